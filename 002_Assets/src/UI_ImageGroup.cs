using UnityEngine;

//------------------------------------------------------------------------------------------
// a group of images set up in the inspector; screens, windows and widgets create them on a layer
//------------------------------------------------------------------------------------------
public class UI_ImageGroup : MonoBehaviour
{
	/// <summary>
	/// Filled in the inspector. Each entry is one image to create.
	/// </summary>
	public ui.Image.InspectorParams2[] _Images;
}
