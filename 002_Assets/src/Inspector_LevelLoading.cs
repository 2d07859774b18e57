using UnityEngine;

//------------------------------------------------------------------------------------------
// holds the level loading screen params for the inspector (App shows dr.Loading_Level
// while a level loads)
//------------------------------------------------------------------------------------------
public class Inspector_LevelLoading : MonoBehaviour
{
	/// <summary>
	/// Values shown by the level loading screen while a level loads.
	/// </summary>
	public dr.Loading_Level.InspectorParams _LevelLoading;
}
