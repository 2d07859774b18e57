/*
 * Component with no behaviour that only exposes a public generated-level scene reference.
 */
using UnityEngine;

public class PlayerCamera : MonoBehaviour
{
	public dr.GeneratedLevel.Scene _Scene;
    
	// ###########################################################################
	// ###########################################################################
}
