using UnityEngine;

//------------------------------------------------------------------------------------------
// holds the loading progress animation params for the inspector (Loader, Window_Loading)
//------------------------------------------------------------------------------------------
public class Inspector_LoadingProgress : MonoBehaviour
{
	/// <summary>
	/// Values for the loading progress animation used by Loader and Window_Loading.
	/// </summary>
	public dr.Loading_Progress.InspectorParams _LoadingProgress;
}
