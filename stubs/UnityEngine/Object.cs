// Stand-in for UnityEngine (Unity 4.x): Object, the base of every engine object: name, instance id, "destroyed
// equals null", Destroy (at the end of the frame), DestroyImmediate, DontDestroyOnLoad and Instantiate (a deep copy).
using System;

namespace UnityEngine
{
	public class Object
	{
		static int s_nextInstanceID;

		int m_instanceID;
		string m_name = "";
		internal bool m_destroyed;

		public Object()
		{
			m_instanceID = ++s_nextInstanceID;
		}

		public string name
		{
			get { return GetName(); }
			set { SetName(value); }
		}

		// a component's name is its GameObject's name
		internal virtual string GetName() { return m_name; }
		internal virtual void SetName(string value) { m_name = value; }

		public int GetInstanceID()
		{
			return m_instanceID;
		}

		// a copy made by Instantiate gets its own id
		internal void NewInstanceID()
		{
			m_instanceID = ++s_nextInstanceID;
			m_destroyed = false;
		}

		internal static bool IsNull(Object o)
		{
			return (object)o == null || o.m_destroyed;
		}

		public static implicit operator bool(Object exists)
		{
			return !IsNull(exists);
		}

		public static bool operator ==(Object x, Object y)
		{
			bool xNull = IsNull(x);
			bool yNull = IsNull(y);
			if (xNull || yNull)
				return xNull && yNull;
			return ReferenceEquals(x, y);
		}

		public static bool operator !=(Object x, Object y)
		{
			return !(x == y);
		}

		public override bool Equals(object other)
		{
			Object o = other as Object;
			if ((object)o == null && other != null)
				return false;
			return this == o;
		}

		public override int GetHashCode()
		{
			return m_instanceID;
		}

		public override string ToString()
		{
			return name + " (" + GetType().FullName + ")";
		}

		//----------------------------------------------------------------------------------------------------------------
		// Destroy
		//----------------------------------------------------------------------------------------------------------------
		public static void Destroy(Object obj)
		{
			UnityPlayer.QueueDestroy(obj, 0f);
		}

		public static void Destroy(Object obj, float t)
		{
			UnityPlayer.QueueDestroy(obj, t);
		}

		public static void DestroyImmediate(Object obj)
		{
			UnityPlayer.DestroyNow(obj);
		}

		public static void DestroyObject(Object obj)
		{
			UnityPlayer.QueueDestroy(obj, 0f);
		}

		public static void DontDestroyOnLoad(Object target)
		{
			GameObject go = target as GameObject;
			if ((object)go == null && target is Component)
				go = ((Component)target).gameObject;
			if ((object)go != null)
				go.transform.root.gameObject.m_dontDestroyOnLoad = true;
		}

		//----------------------------------------------------------------------------------------------------------------
		// Instantiate: a GameObject (or a component's GameObject) is copied with its whole tree; another asset is cloned
		//----------------------------------------------------------------------------------------------------------------
		public static Object Instantiate(Object original)
		{
			if (IsNull(original))
				throw new ArgumentException("The Object you want to instantiate is null.");
			return Serialization.Instantiate(original, false, Vector3.zero, Quaternion.identity);
		}

		public static Object Instantiate(Object original, Vector3 position, Quaternion rotation)
		{
			if (IsNull(original))
				throw new ArgumentException("The Object you want to instantiate is null.");
			return Serialization.Instantiate(original, true, position, rotation);
		}

		// a plain asset (material, texture, clip...): its fields copied, arrays copied too
		internal virtual Object CloneAsset()
		{
			Object copy = (Object)MemberwiseClone();
			copy.NewInstanceID();
			foreach (System.Reflection.FieldInfo f in Serialization.AllInstanceFields(GetType(), typeof(Object)))
			{
				Array a = f.GetValue(copy) as Array;
				if (a != null)
					f.SetValue(copy, a.Clone());
			}
			copy.m_name = m_name + "(Clone)";
			return copy;
		}
	}
}
