/*
 * Component that only stores inspector-set gravity and jump velocity values.
 */
using UnityEngine;

public class Player_JumpOverride : MonoBehaviour
{
	public float _Gravity;
	public float _JumpVelocity;
}
