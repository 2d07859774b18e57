/*
 * Forwards animation event callbacks, whose names match those attached to the reload and grenade
 * clips, to the linked PlayerAttack; each does nothing when none is linked.
 */
using UnityEngine;

public class PlayerAnimation_EventReceiver : MonoBehaviour {

	public PlayerAttack _PlayerAttack;

	public void AnimationEvent_DropClips()
	{
		if (_PlayerAttack)
		{
			_PlayerAttack.AnimationEvent_DropClips();
		}
	}

	public void AnimationEvent_Reload()
	{
		if (_PlayerAttack)
		{
			_PlayerAttack.AnimationEvent_Reload();
		}
	}

	public void AnimationEvent_PullPin()
	{
		if (_PlayerAttack)
		{
			_PlayerAttack.AnimationEvent_PullPin();
		}

	}
	public void AnimationEvent_ThrowGrenade()
	{
		if (_PlayerAttack)
		{
			_PlayerAttack.AnimationEvent_ThrowGrenade();
		}
	}
}
