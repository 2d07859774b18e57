// Stand-in for Unity's serialization (internal): which fields of a script are serialized, the defaults it guarantees,
// and Instantiate's deep copy.
// - A script's serialized fields: public or [SerializeField], not static/readonly/[NonSerialized], of a type Unity
//   serializes: primitives, enums, strings, UnityEngine.Object references, Unity's structs (Vector3, Color, Rect...),
//   [Serializable] classes/structs of the game, and one-dimensional arrays and List<T> of those.
// - Defaults (AddComponent, load, Instantiate): such a string is never null (""), an array or list never null (empty),
//   a [Serializable] class field never null (an instance is made, its own fields likewise, to a depth of 7), and null
//   elements of arrays/lists of [Serializable] classes are made too.
// - Instantiate copies a script's serialized fields (Unity's rule: the rest keep what the constructor gave them);
//   an engine component (not a MonoBehaviour) gets all its fields copied, then OnCopied. References to objects inside
//   the copied tree point into the copy, others are kept; [Serializable] values and arrays/lists are deep-copied.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
	internal static class Serialization
	{
		const int MaxDepth = 7;
		const BindingFlags Declared = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

		static readonly Dictionary<Type, FieldInfo[]> s_serializedFields = new Dictionary<Type, FieldInfo[]>();

		//----------------------------------------------------------------------------------------------------------------
		// Fields and types
		//----------------------------------------------------------------------------------------------------------------
		// the instance fields of type and its bases, below `stop`
		internal static List<FieldInfo> AllInstanceFields(Type type, Type stop)
		{
			List<FieldInfo> fields = new List<FieldInfo>();
			for (Type t = type; t != null && t != stop && t != typeof(object); t = t.BaseType)
				fields.AddRange(t.GetFields(Declared));
			return fields;
		}

		internal static FieldInfo[] SerializedFields(Type type)
		{
			FieldInfo[] fields;
			if (!s_serializedFields.TryGetValue(type, out fields))
			{
				List<FieldInfo> list = new List<FieldInfo>();
				foreach (FieldInfo f in AllInstanceFields(type, typeof(MonoBehaviour)))
					if (IsSerialized(f))
						list.Add(f);
				fields = list.ToArray();
				s_serializedFields[type] = fields;
			}
			return fields;
		}

		internal static bool IsSerialized(FieldInfo f)
		{
			if (f.IsStatic || f.IsInitOnly || f.IsLiteral || f.IsDefined(typeof(NonSerializedAttribute), false))
				return false;
			if (!f.IsPublic && !f.IsDefined(typeof(SerializeField), true))
				return false;
			return IsSerializableType(f.FieldType);
		}

		internal static bool IsSerializableType(Type t)
		{
			if (t.IsArray)
				return t.GetArrayRank() == 1 && IsElementType(t.GetElementType());
			if (IsList(t))
				return IsElementType(t.GetGenericArguments()[0]);
			return IsSingleValue(t);
		}

		static bool IsElementType(Type t)
		{
			return !t.IsArray && !IsList(t) && IsSingleValue(t);
		}

		// a single serializable value (not a collection)
		static bool IsSingleValue(Type t)
		{
			if (t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t))
				return true;
			return IsEngineData(t) || IsGameData(t);
		}

		internal static bool IsList(Type t)
		{
			return t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>);
		}

		// Unity's own data types (Vector3, Color, Rect, AnimationCurve...): copied as they are, classes cloned
		static bool IsEngineData(Type t)
		{
			return t.Namespace == "UnityEngine" && !typeof(Object).IsAssignableFrom(t) && !typeof(Attribute).IsAssignableFrom(t)
				&& !typeof(Delegate).IsAssignableFrom(t) && !t.IsInterface && !t.IsAbstract && !t.IsEnum;
		}

		// a [Serializable] class or struct of the game
		internal static bool IsGameData(Type t)
		{
			if (t.IsInterface || t.IsAbstract || t.IsGenericType || t.IsPrimitive || t.IsEnum || typeof(Delegate).IsAssignableFrom(t))
				return false;
			if (t.Namespace != null && (t.Namespace == "System" || t.Namespace.StartsWith("System.") || t.Namespace == "UnityEngine"))
				return false;
			return t.IsDefined(typeof(SerializableAttribute), false);
		}

		internal static object New(Type t)
		{
			try
			{
				return Activator.CreateInstance(t, true);
			}
			catch (MissingMethodException)
			{
				return RuntimeHelpers.GetUninitializedObject(t);
			}
		}

		//----------------------------------------------------------------------------------------------------------------
		// Defaults
		//----------------------------------------------------------------------------------------------------------------
		internal static void ApplyDefaults(object obj)
		{
			ApplyDefaults(obj, 0);
		}

		static void ApplyDefaults(object obj, int depth)
		{
			foreach (FieldInfo f in SerializedFields(obj.GetType()))
			{
				if (f.FieldType.IsValueType)
					continue;
				object v = f.GetValue(obj);
				if (v == null)
				{
					v = CreateDefault(f.FieldType, depth);
					if (v != null)
						f.SetValue(obj, v);
				}
				else
					FillDefaults(v, f.FieldType, depth);
			}
		}

		static object CreateDefault(Type t, int depth)
		{
			if (t == typeof(string))
				return "";
			if (t.IsArray)
				return Array.CreateInstance(t.GetElementType(), 0);
			if (IsList(t))
				return Activator.CreateInstance(t);
			if (t == typeof(AnimationCurve) || t == typeof(GUIStyle))
				return Activator.CreateInstance(t);
			if (IsGameData(t) && !t.IsValueType && depth < MaxDepth)
			{
				object v = New(t);
				ApplyDefaults(v, depth + 1);
				return v;
			}
			return null;
		}

		static void FillDefaults(object v, Type t, int depth)
		{
			if (depth >= MaxDepth)
				return;
			if (t.IsArray || IsList(t))
			{
				Type element = t.IsArray ? t.GetElementType() : t.GetGenericArguments()[0];
				if (!IsGameData(element) || element.IsValueType)
					return;
				IList list = (IList)v;
				for (int i = 0; i < list.Count; i++)
				{
					if (list[i] == null)
						list[i] = CreateDefault(element, depth + 1);
					else
						ApplyDefaults(list[i], depth + 1);
				}
			}
			else if (IsGameData(t) && !t.IsValueType)
				ApplyDefaults(v, depth + 1);
		}

		//----------------------------------------------------------------------------------------------------------------
		// Instantiate
		//----------------------------------------------------------------------------------------------------------------
		internal static Object Instantiate(Object original, bool placed, Vector3 position, Quaternion rotation)
		{
			GameObject source = original as GameObject;
			if ((object)source == null && original is Component)
				source = ((Component)original).m_gameObject;
			if ((object)source == null)
				return original.CloneAsset();

			Dictionary<Object, Object> map = new Dictionary<Object, Object>(ReferenceEqualityComparer.Instance);
			List<Component> sources = new List<Component>();
			GameObject copy = CloneTree(source, null, map, sources);
			copy.name = source.name + "(Clone)";
			Transform t = copy.transform;
			t.localPosition = placed ? position : source.transform.position;
			t.localRotation = placed ? rotation : source.transform.rotation;
			t.localScale = source.transform.localScale;

			foreach (Component c in sources)
				CopyFields(c, (Component)map[c], map);
			foreach (Component c in sources)
			{
				Component d = (Component)map[c];
				if (d is MonoBehaviour)
					ApplyDefaults(d);
				else
				{
					try
					{
						d.OnCopied(c);
					}
					catch (Exception e)
					{
						Debug.LogException(e);
					}
				}
			}
			AwakenTree(copy);
			return original is Component ? map[original] : copy;
		}

		static GameObject CloneTree(GameObject source, Transform parent, Dictionary<Object, Object> map, List<Component> sources)
		{
			GameObject copy = new GameObject(source.name, false);
			copy.m_activeSelf = source.activeSelf;
			copy.tag = source.tag;
			copy.layer = source.layer;
			copy.isStatic = source.isStatic;
			Transform t = copy.transform;
			if ((object)parent != null)
			{
				t.m_parent = parent;
				parent.m_children.Add(t);
			}
			t.localPosition = source.transform.localPosition;
			t.localRotation = source.transform.localRotation;
			t.localScale = source.transform.localScale;
			map[source] = copy;
			map[source.transform] = t;
			foreach (Component c in source.m_components)
			{
				if (c is Transform)
					continue;
				map[c] = copy.AttachNew(c.GetType());
				sources.Add(c);
			}
			foreach (Transform child in source.transform.m_children)
				CloneTree(child.m_gameObject, t, map, sources);
			return copy;
		}

		static void AwakenTree(GameObject go)
		{
			if (!go.activeInHierarchy)
				return;
			foreach (Component c in go.m_components.ToArray())
				UnityPlayer.Awaken(c);
			foreach (Transform child in go.transform.m_children.ToArray())
				AwakenTree(child.m_gameObject);
		}

		static void CopyFields(Component source, Component copy, Dictionary<Object, Object> map)
		{
			if (source is MonoBehaviour)
			{
				((Behaviour)copy).m_enabled = ((Behaviour)source).m_enabled;
				foreach (FieldInfo f in SerializedFields(source.GetType()))
					f.SetValue(copy, CloneValue(f.GetValue(source), f.FieldType, map, 0));
				return;
			}
			foreach (FieldInfo f in AllInstanceFields(source.GetType(), typeof(Component)))
			{
				object v = f.GetValue(source);
				if (v == null || v is Object || v is Array || IsList(v.GetType()) || IsGameData(v.GetType()))
					v = CloneValue(v, f.FieldType, map, 0);
				f.SetValue(copy, v);
			}
		}

		static object CloneValue(object v, Type declared, Dictionary<Object, Object> map, int depth)
		{
			if (v == null)
				return null;
			Object o = v as Object;
			if ((object)o != null)
			{
				Object mapped;
				return map.TryGetValue(o, out mapped) ? mapped : o;
			}
			Type t = v.GetType();
			if (t.IsValueType || t == typeof(string))
				return v;
			Array a = v as Array;
			if (a != null)
			{
				Type element = t.GetElementType();
				Array copy = Array.CreateInstance(element, a.Length);
				for (int i = 0; i < a.Length; i++)
					copy.SetValue(CloneValue(a.GetValue(i), element, map, depth), i);
				return copy;
			}
			if (IsList(t))
			{
				Type element = t.GetGenericArguments()[0];
				IList copy = (IList)Activator.CreateInstance(t);
				foreach (object item in (IList)v)
					copy.Add(CloneValue(item, element, map, depth));
				return copy;
			}
			if (IsGameData(t))
			{
				if (depth >= MaxDepth)
					return null;
				// Unity stores the declared type (no polymorphism)
				Type stored = IsGameData(declared) && declared.IsAssignableFrom(t) ? declared : t;
				object copy = New(stored);
				foreach (FieldInfo f in SerializedFields(stored))
					f.SetValue(copy, CloneValue(f.GetValue(v), f.FieldType, map, depth + 1));
				return copy;
			}
			if (IsEngineData(t))
			{
				object copy = s_memberwiseClone.Invoke(v, null);
				foreach (FieldInfo f in AllInstanceFields(t, typeof(object)))
				{
					Array inner = f.GetValue(copy) as Array;
					if (inner != null)
						f.SetValue(copy, inner.Clone());
				}
				return copy;
			}
			return v;
		}

		static readonly MethodInfo s_memberwiseClone = typeof(object).GetMethod("MemberwiseClone", BindingFlags.Instance | BindingFlags.NonPublic);
	}
}
