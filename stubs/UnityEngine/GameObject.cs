// Stand-in for UnityEngine (Unity 4.x): GameObject, a node of the scene with its components, tag, layer and active
// state. A GameObject made with `new` is in the scene; one loaded by Resources is an asset (a prefab) until instantiated.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public sealed class GameObject : Object
	{
		internal readonly List<Component> m_components = new List<Component>();
		readonly Transform m_transform;
		internal bool m_activeSelf = true;
		string m_tag = "Untagged";
		int m_layer;
		bool m_isStatic;
		internal readonly bool m_isAsset;		// part of a loaded resource (a prefab): not in the scene
		internal bool m_dontDestroyOnLoad;

		public GameObject() : this("New Game Object")
		{
		}

		public GameObject(string name) : this(name, false)
		{
		}

		internal GameObject(string name, bool asset)
		{
			this.name = name;
			m_isAsset = asset;
			m_transform = new Transform();
			m_transform.m_gameObject = this;
			m_components.Add(m_transform);
			if (!asset)
				UnityPlayer.Register(this);
		}

		public Transform transform { get { return m_transform; } }
		public GameObject gameObject { get { return this; } }

		public bool activeSelf { get { return m_activeSelf; } }

		public bool activeInHierarchy
		{
			get
			{
				Transform parent = m_transform.m_parent;
				return m_activeSelf && ((object)parent == null || parent.m_gameObject.activeInHierarchy);
			}
		}

		public void SetActive(bool value)
		{
			if (m_activeSelf == value)
				return;
			bool before = activeInHierarchy;
			m_activeSelf = value;
			if (before != activeInHierarchy)
				UnityPlayer.OnActiveChanged(this, !before);
		}

		public string tag
		{
			get { return m_tag; }
			set { m_tag = value; }
		}

		public int layer
		{
			get { return m_layer; }
			set { m_layer = value; }
		}

		public bool isStatic
		{
			get { return m_isStatic; }
			set { m_isStatic = value; }
		}

		// Unity 4 shortcuts
		public Animation animation { get { return GetComponent<Animation>(); } }
		public AudioSource audio { get { return GetComponent<AudioSource>(); } }
		public Collider collider { get { return GetComponent<Collider>(); } }
		public Renderer renderer { get { return GetComponent<Renderer>(); } }
		public Rigidbody rigidbody { get { return GetComponent<Rigidbody>(); } }

		//----------------------------------------------------------------------------------------------------------------
		// Components
		//----------------------------------------------------------------------------------------------------------------
		public T AddComponent<T>() where T : Component
		{
			return (T)AddComponent(typeof(T), true);
		}

		// adds the components the type requires first ([RequireComponent]); in the scene it runs Awake/OnEnable when
		// `awake` is set and the object is active
		internal Component AddComponent(Type type, bool awake)
		{
			if (type == typeof(Transform))
				return m_transform;
			foreach (RequireComponent rc in type.GetCustomAttributes(typeof(RequireComponent), true))
				foreach (Type required in rc.m_types)
					if ((object)required != null && GetComponent(required) == null)
						AddComponent(required, awake);
			Component c = AttachNew(type);
			if (c is MonoBehaviour)
				Serialization.ApplyDefaults(c);
			if (!m_isAsset && awake && activeInHierarchy)
				UnityPlayer.Awaken(c);
			return c;
		}

		// a new component of the type, attached (and in the scene registered), not awake yet
		internal Component AttachNew(Type type)
		{
			Component c = (Component)Activator.CreateInstance(type, true);
			c.m_gameObject = this;
			m_components.Add(c);
			if (!m_isAsset)
				UnityPlayer.ComponentAdded(c);
			return c;
		}

		internal Component GetComponent(Type type)
		{
			foreach (Component c in m_components)
				if (type.IsInstanceOfType(c))
					return c;
			return null;
		}

		public T GetComponent<T>()
		{
			foreach (Component c in m_components)
				if (c is T)
					return (T)(object)c;
			return default(T);
		}

		public T[] GetComponents<T>()
		{
			List<T> found = new List<T>();
			foreach (Component c in m_components)
				if (c is T)
					found.Add((T)(object)c);
			return found.ToArray();
		}

		// depth first, this object first; only active objects
		public T GetComponentInChildren<T>()
		{
			if (!activeInHierarchy)
				return default(T);
			T c = GetComponent<T>();
			if (c != null)
				return c;
			foreach (Transform child in m_transform.m_children)
			{
				c = child.m_gameObject.GetComponentInChildren<T>();
				if (c != null)
					return c;
			}
			return default(T);
		}

		public T[] GetComponentsInChildren<T>()
		{
			List<T> found = new List<T>();
			CollectInChildren(found);
			return found.ToArray();
		}

		void CollectInChildren<T>(List<T> found)
		{
			if (!activeInHierarchy)
				return;
			foreach (Component c in m_components)
				if (c is T)
					found.Add((T)(object)c);
			foreach (Transform child in m_transform.m_children)
				child.m_gameObject.CollectInChildren(found);
		}

		//----------------------------------------------------------------------------------------------------------------
		// Finding scene objects (active ones only, as in Unity)
		//----------------------------------------------------------------------------------------------------------------
		public static GameObject[] FindGameObjectsWithTag(string tag)
		{
			List<GameObject> found = new List<GameObject>();
			foreach (GameObject go in UnityPlayer.SceneObjects())
				if (go.m_tag == tag && go.activeInHierarchy)
					found.Add(go);
			return found.ToArray();
		}

		// a name, or a path from a root object ("root/child/grandchild")
		public static GameObject Find(string name)
		{
			string[] path = name.Trim('/').Split('/');
			foreach (GameObject go in UnityPlayer.SceneObjects())
			{
				if (!go.activeInHierarchy || go.name != path[path.Length - 1])
					continue;
				if (path.Length == 1)
					return go;
				Transform t = go.m_transform;
				int i = path.Length - 1;
				while (i > 0 && (object)t.m_parent != null && t.m_parent.name == path[i - 1])
				{
					t = t.m_parent;
					i--;
				}
				if (i == 0 && (object)t.m_parent == null)
					return go;
			}
			return null;
		}
	}
}
