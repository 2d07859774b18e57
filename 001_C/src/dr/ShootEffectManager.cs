/*
 * Pools line objects for shot visuals, plus optional ricochet particle emitters, under one
 * container object. Init clones the prefab a fixed number of times into free lists. Each
 * CreateEffect moves one line from the free list to the busy list, and ManualUpdate advances,
 * expires or ricochets busy lines and returns spent emitters to their pool. Init must succeed
 * before the other calls do anything. ManualDestroy destroys the container and empties every list,
 * so Init can run again.
 */
using UnityEngine;
using System.Collections.Generic;
using Game.Track;

namespace dr
{
public class ShootEffectManager
{
	GameObject _Container;

	public class EffectParams
	{
		public Vector3 point;
		public Vector3 target;
		public Vector3 direction;
	}

	// a line from the emiter to the target that follows both (shocker discharge)
	public class EffectParams2
	{
		public Transform emiter;
		public Transform target;
	}

	public class ShootLine : MonoBehaviour
	{
		public float _Speed;
		public bool _LineAnimation;

		public float _LifeTime;

		public bool _ToTarget;

		public float _MaxRicochetDistance;
		public ParticleEmitter _RicochetParticles;
	}

	/// <summary>
	/// Per-line runtime state. emiter stays null for lines made from EffectParams, which is how
	/// ManualUpdate tells straight-moving lines from lines that follow two transforms.
	/// </summary>
	class LineState
	{
		public Transform lineTransform;
		public Vector3 direction;
		public float elapsed;
		
		public bool hasHit;
		public float hitTime;
		public Vector3 hitPoint;
		public Vector3 reflectDirection;

		public Transform emiter;
		public Transform target;
	}
	class RicochetState
	{
		public ParticleEmitter emitter;
		public Transform emitterTransform;
	}
	

	float _LifeTime;
	float _SpeedMultiplier; //if 0, animation is off
	/// <summary>
	/// Seconds per unit of distance, used to time when a moving line reaches its raycast hit.
	/// </summary>
	float _InvSpeed;

	List<LineState> _FreeEffects = new List<LineState>();
	List<LineState> _BusyEffects = new List<LineState>();

	List<RicochetState> _FreeRicochets = new List<RicochetState>();
	List<RicochetState> _BusyRicochets = new List<RicochetState>();
	
	float _MaxRicochetDistance;

	/// <summary>
	/// Ricochet raycasts only hit colliders on the Default layer.
	/// </summary>
	int _LayerMask = 1 << LayerMask.NameToLayer("Default");
	
	ParticleEmitter _RicochetParticles;

	bool _ToTarget;
	
	bool inited = false;

	public void Init(ShootLine effectPrefab, int count)
	{
		if (inited)
			return;
		
		if (effectPrefab == null || count <= 0)
			return;
		
		_Container = new GameObject(StringTable.GetString428());
		
		_LifeTime = effectPrefab._LifeTime;
		// With _LineAnimation off the line stays where it was spawned, but hit timing still uses
		// _Speed through _InvSpeed.
		_SpeedMultiplier = effectPrefab._LineAnimation ? effectPrefab._Speed : 0.0f;
		_InvSpeed = effectPrefab._Speed > 0 ? 1.0f / effectPrefab._Speed : 0.0f;
		
		_MaxRicochetDistance = effectPrefab._MaxRicochetDistance;
		_ToTarget = effectPrefab._ToTarget;
		
		_FreeEffects.Capacity = count;
		_BusyEffects.Capacity = count;

		for (int i = 0; i < count; ++i)
		{
			ShootLine effect = Object.Instantiate(effectPrefab) as ShootLine;
			if (effect == null)
				return;

			effect.gameObject.SetActive(false);
			effect.transform.parent = _Container.transform;

			LineState se = new LineState();
			se.lineTransform = effect.transform;
			_FreeEffects.Add(se);
		}
		
		// Ricochet emitters are pooled only when the prefab has particles and a positive raycast
		// range; otherwise _RicochetParticles stays unset and CreateEffect never raycasts.
		if (effectPrefab._RicochetParticles && effectPrefab._MaxRicochetDistance > 0.0f)
		{
			_RicochetParticles = effectPrefab._RicochetParticles;
			_FreeRicochets.Capacity = count;
			_BusyRicochets.Capacity = count;
			
			for (int i = 0; i < count; ++i)
			{
				ParticleEmitter particles = Object.Instantiate(effectPrefab._RicochetParticles) as ParticleEmitter;
				if (particles == null)
					return;

				particles.gameObject.SetActive(false);
				particles.transform.parent = _Container.transform;

				RicochetState re = new RicochetState();
				re.emitter = particles;
				re.emitterTransform = particles.transform;
				_FreeRicochets.Add(re);
			}
		}
		inited = true;
	}
	
	public void ManualDestroy()
	{
		if (!inited)
			return;
		
		if (_Container)
		{
			Object.Destroy(_Container);
			_Container = null;
		}

		_FreeEffects.Clear();
		_BusyEffects.Clear();
		_FreeRicochets.Clear();
		_BusyRicochets.Clear();

		inited = false;
	}

	public void CreateEffect(EffectParams e)
	{
		if (!inited || e == null)
			return;
		
		if (_FreeEffects.Count == 0)
		{
			DebugLog.Log( StringTable.GetString429() );
			return;
		}

		// Taking from the end of the list avoids shifting the remaining entries.
		int last = _FreeEffects.Count - 1;
		LineState effect = _FreeEffects[last];
		_FreeEffects.RemoveAt(last);

		effect.lineTransform.position = e.point;
		effect.lineTransform.rotation = Quaternion.LookRotation(e.direction);

		// Stretching local z by the distance makes the line reach the target point.
		if (_ToTarget)
			effect.lineTransform.localScale = new Vector3(1.0f, 1.0f, (e.target - e.point).magnitude);

		effect.lineTransform.gameObject.SetActive(true);

		effect.direction = e.direction;
		effect.elapsed = 0.0f;

		effect.hasHit = false;

		RaycastHit hit;
		if (_RicochetParticles && Physics.Raycast(e.point, e.direction, out hit, _MaxRicochetDistance, _LayerMask))
		{
			effect.hasHit = true;
			// Time for the line to travel to the hit. For example, a hit 10 units away at speed 50
			// gives 0.2 seconds; with speed 0 it is 0 and the ricochet fires on the first update.
			effect.hitTime = (hit.point - e.point).magnitude * _InvSpeed;
			effect.hitPoint = hit.point;
			effect.reflectDirection = Vector3.Reflect(e.direction, hit.normal);
		}

		_BusyEffects.Add(effect);
	}

	public void CreateEffect(EffectParams2 e)
	{
		if (!inited || e == null || !e.emiter || !e.target)
			return;
		
		if (_FreeEffects.Count == 0)
		{
			DebugLog.Log( StringTable.GetString429() );
			return;
		}

		int last = _FreeEffects.Count - 1;
		LineState effect = _FreeEffects[last];
		_FreeEffects.RemoveAt(last);

		effect.emiter = e.emiter;
		effect.target = e.target;
		effect.elapsed = 0.0f;
		effect.hasHit = false;

		// The line is positioned before activation so it first shows between the two transforms.
		FollowEmiterAndTarget(effect);
		effect.lineTransform.gameObject.SetActive(true);

		_BusyEffects.Add(effect);
	}

	void FollowEmiterAndTarget(LineState effect)
	{
		Vector3 point = effect.emiter.position;
		Vector3 direction = effect.target.position - point;

		effect.lineTransform.position = point;
		// LookRotation needs a non-zero direction, so coincident transforms keep the previous
		// rotation while the length becomes 0.
		if (direction.sqrMagnitude > 0.0f)
			effect.lineTransform.rotation = Quaternion.LookRotation(direction);
		effect.lineTransform.localScale = new Vector3(1.0f, 1.0f, direction.magnitude);
	}

	public void ManualUpdate (float dt) 
	{	
		if (!inited)
			return;

		// Iterating backwards lets RemoveAt(i) drop the current entry without skipping the next
		// one.
		for (int i = _BusyEffects.Count - 1; i >= 0; --i)
		{
			LineState effect = _BusyEffects[i];
			effect.elapsed += dt;

			// When every ricochet emitter is busy, the hit is ignored and the line runs until
			// _LifeTime instead.
			if (effect.hasHit && effect.elapsed >= effect.hitTime && _FreeRicochets.Count > 0)
			{
				int last = _FreeRicochets.Count - 1;
				RicochetState re = _FreeRicochets[last];
				_FreeRicochets.RemoveAt(last);

				re.emitterTransform.position = effect.hitPoint;
				re.emitterTransform.rotation = Quaternion.LookRotation(effect.reflectDirection);
				re.emitter.gameObject.SetActive(true);
				re.emitter.Emit();
				_BusyRicochets.Add(re);

				effect.lineTransform.gameObject.SetActive(false);
				_FreeEffects.Add(effect);
				_BusyEffects.RemoveAt(i);
			}
			else if (effect.elapsed >= _LifeTime)
			{
				effect.lineTransform.gameObject.SetActive(false);
				effect.emiter = null;
				effect.target = null;
				_FreeEffects.Add(effect);
				_BusyEffects.RemoveAt(i);
			}
			else if ((object)effect.emiter != null)
			{
				if (effect.emiter && effect.target)
					FollowEmiterAndTarget(effect);
			}
			else
			{
				effect.lineTransform.position += effect.direction * (dt * _SpeedMultiplier);
			}
		}

		for (int i = _BusyRicochets.Count - 1; i >= 0; --i)
		{
			RicochetState re = _BusyRicochets[i];
			// An emitter returns to the pool once all particles from its single Emit burst have
			// died.
			if (re.emitter.particleCount <= 0)
			{
				re.emitterTransform.gameObject.SetActive(false);
				_FreeRicochets.Add(re);
				_BusyRicochets.RemoveAt(i);
			}
		}
	}

}

}
