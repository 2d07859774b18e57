// Stand-in for UnityEngine (Unity 4.x): AndroidJavaObject, a Java object reached through JNI.
// There is no Java VM on this platform: a Java object is named by where it came from (its class, or the object and
// the member that gave it). A call for an object (Call/CallStatic/GetStatic<AndroidJavaObject>) answers such a plain
// object, which takes further calls; a call for its effect (Call) prints what it starts; any other answer is the
// type's default value.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public class AndroidJavaObject
	{
		protected string m_className;

		public AndroidJavaObject(string className, params object[] args)
		{
			m_className = className;
		}

		public void Call(string methodName, params object[] args)
		{
			Console.WriteLine("Android: " + m_className + "." + methodName + "(" + Describe(args) + ")");
		}

		public ReturnType Call<ReturnType>(string methodName, params object[] args)
		{
			return Answer<ReturnType>(m_className + "." + methodName + "()");
		}

		public ReturnType CallStatic<ReturnType>(string methodName, params object[] args)
		{
			return Answer<ReturnType>(m_className + "." + methodName + "()");
		}

		public FieldType GetStatic<FieldType>(string fieldName)
		{
			return Answer<FieldType>(m_className + "." + fieldName);
		}

		static T Answer<T>(string name)
		{
			if (typeof(T) == typeof(AndroidJavaObject))
				return (T)(object)new AndroidJavaObject(name);
			return default(T);
		}

		static string Describe(object[] args)
		{
			List<string> list = new List<string>();
			foreach (object a in args)
				list.Add(a is AndroidJavaObject ? ((AndroidJavaObject)a).m_className : a == null ? "null" : a.ToString());
			return string.Join(", ", list);
		}
	}
}
