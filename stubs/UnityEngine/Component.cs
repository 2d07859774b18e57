// Stand-in for UnityEngine (Unity 4.x): Component, a part of a GameObject, with the Unity-4 shortcut properties.
using System;

namespace UnityEngine
{
	public class Component : Object
	{
		internal GameObject m_gameObject;
		internal bool m_awoken;		// Awake (or EngineAwake) was called: it is part of the live scene

		public GameObject gameObject { get { return m_gameObject; } }
		public Transform transform { get { return m_gameObject.transform; } }

		internal override string GetName() { return (object)m_gameObject != null ? m_gameObject.name : base.GetName(); }
		internal override void SetName(string value)
		{
			if ((object)m_gameObject != null)
				m_gameObject.name = value;
			else
				base.SetName(value);
		}

		// Unity 4 shortcuts
		public Rigidbody rigidbody { get { return GetComponent<Rigidbody>(); } }
		public Collider collider { get { return GetComponent<Collider>(); } }
		public Renderer renderer { get { return GetComponent<Renderer>(); } }
		public Light light { get { return GetComponent<Light>(); } }
		public ConstantForce constantForce { get { return GetComponent<ConstantForce>(); } }
		public Animation animation { get { return GetComponent<Animation>(); } }
		public AudioSource audio { get { return GetComponent<AudioSource>(); } }

		public T GetComponent<T>()
		{
			return m_gameObject.GetComponent<T>();
		}

		public T GetComponentInChildren<T>()
		{
			return m_gameObject.GetComponentInChildren<T>();
		}

		public T[] GetComponentsInChildren<T>()
		{
			return m_gameObject.GetComponentsInChildren<T>();
		}

		// calls the method named methodName on every MonoBehaviour of this GameObject
		public void SendMessage(string methodName)
		{
			UnityPlayer.SendMessage(m_gameObject, methodName, null, true);
		}

		//----------------------------------------------------------------------------------------------------------------
		// Hooks for the engine's own components (colliders, animation, audio...): the player loop calls them
		//----------------------------------------------------------------------------------------------------------------
		// once, when the component first becomes part of an active scene object (before the scripts' Awake of later components)
		internal virtual void EngineAwake() { }
		// every frame, after the physics step (FixedUpdate), for components of active scene objects
		internal virtual void EngineFixedUpdate() { }
		// every frame, after Update and the coroutines, before LateUpdate (animation and audio advance here)
		internal virtual void EngineUpdate() { }
		// after Instantiate copied this component's fields from the original (fix per-instance state here)
		internal virtual void OnCopied(Component original) { }
	}
}
