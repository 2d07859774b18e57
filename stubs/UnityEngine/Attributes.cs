// Stand-in for UnityEngine (Unity 4.x): the attributes the scripts carry: SerializeField (a private field is
// serialized), HideInInspector, RequireComponent (AddComponent adds the required components first), Header.
using System;

namespace UnityEngine
{
	[AttributeUsage(AttributeTargets.Field)]
	public sealed class SerializeField : Attribute
	{
	}

	[AttributeUsage(AttributeTargets.Field)]
	public sealed class HideInInspector : Attribute
	{
	}

	[AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
	public sealed class RequireComponent : Attribute
	{
		internal readonly Type[] m_types;

		public RequireComponent(Type requiredComponent)
		{
			m_types = new Type[] { requiredComponent };
		}
	}

	[AttributeUsage(AttributeTargets.Field, AllowMultiple = true)]
	public class HeaderAttribute : Attribute
	{
		internal readonly string m_header;

		public HeaderAttribute(string header)
		{
			m_header = header;
		}
	}
}
