/*
 * Forwards Unity's frame, level-load, pause and quit callbacks to the static dr.App.
 */
using UnityEngine;
using dr;

public class Main : MonoBehaviour
{
	void Update ()
	{
		App.OnBeginFrame();
	}
	
	void LateUpdate ()
	{
		App.OnEndFrame();
	}
	
	void OnLevelWasLoaded( int level )
	{
		App.OnLevelWasLoaded( level );
	}

	void OnApplicationPause(bool pause)
    {
		App.OnApplicationPause(pause);
    }
	void OnApplicationQuit()
	{
		App.OnApplicationQuit();
	}	
}
