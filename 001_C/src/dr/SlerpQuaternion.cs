/*
 * Turns a rotation from a start to an end orientation over time: a Reset call sets the endpoints,
 * Update advances the clock, and Value gives the current rotation.
 */
using UnityEngine;

namespace dr
{
public class SlerpQuaternion
{
	Quaternion _From = Quaternion.identity;
	Quaternion _To = Quaternion.identity;
	float _T;
	float _Duration;
	float _DurationInv;
	
	Quaternion _Value = Quaternion.identity;

	public void	Reset(Quaternion from, Quaternion to, float duration)
	{
		_From = from;
		_To = to;
		_Duration = duration > 0.0f ? duration : 1.0f;
		_DurationInv = 1.0f / _Duration;
		_T = 0.0f;
		_Value = _From;
	}
	
	public void	ResetSpeed(Quaternion from, Quaternion to, float speed)
	{
		_From = from;
		_To = to;
		if (speed <= 0.0f)
			speed = 1.0f;
		// Duration in seconds from angle and speed. For example, 90 degrees at 45 per second gives
		// 2; equal rotations give 0 and Value stays on that rotation.
		_Duration = Quaternion.Angle(from, to) / speed;
		_DurationInv = _Duration > 0.0f ? 1/_Duration : 1.0f;
		_T = 0.0f;
		_Value = _From;
	}

	public void SetTo(Quaternion to, float speed)
	{
		// Starts from the current value, so retargeting mid-turn stays smooth.
		ResetSpeed(_Value, to, speed);
	}

	public void Update(float dt)
	{
		_T += dt;
		
		float t = Mathf.Clamp01(_T * _DurationInv);
		_Value = Quaternion.Slerp(_From, _To, t);
	}
	
	public Quaternion Value
	{
		get 
		{
			return _Value;
		}
	}

}

}
