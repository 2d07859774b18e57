// Stand-in for UnityEngine (Unity 4.x): Transform, the position, rotation and scale of a GameObject in a real
// hierarchy (world values are computed through the parents).
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	public class Transform : Component, IEnumerable
	{
		internal Transform m_parent;
		internal readonly List<Transform> m_children = new List<Transform>();
		Vector3 m_localPosition = Vector3.zero;
		Quaternion m_localRotation = Quaternion.identity;
		Vector3 m_localScale = Vector3.one;

		internal Transform()
		{
		}

		//----------------------------------------------------------------------------------------------------------------
		// Hierarchy
		//----------------------------------------------------------------------------------------------------------------
		// setting the parent keeps the world position, rotation and scale, as in Unity
		public Transform parent
		{
			get { return m_parent; }
			set { SetParent(value, true); }
		}

		internal void SetParent(Transform value, bool keepWorld)
		{
			if ((object)value == (object)m_parent)
				return;
			for (Transform t = value; (object)t != null; t = t.m_parent)
				if ((object)t == (object)this)
				{
					Debug.LogError("Transform.parent: a transform cannot be its own ancestor");
					return;
				}
			Vector3 position = this.position;
			Quaternion rotation = this.rotation;
			Vector3 scale = lossyScale;
			bool wasActive = m_gameObject.activeInHierarchy;
			if ((object)m_parent != null)
				m_parent.m_children.Remove(this);
			m_parent = value;
			if ((object)value != null)
				value.m_children.Add(this);
			if (keepWorld)
			{
				this.position = position;
				this.rotation = rotation;
				Vector3 ps = (object)value != null ? value.lossyScale : Vector3.one;
				m_localScale = new Vector3(Div(scale.x, ps.x), Div(scale.y, ps.y), Div(scale.z, ps.z));
			}
			if (wasActive != m_gameObject.activeInHierarchy)
				UnityPlayer.OnActiveChanged(m_gameObject, !wasActive);
		}

		static float Div(float a, float b)
		{
			return b == 0f ? 0f : a / b;
		}

		internal Transform root
		{
			get
			{
				Transform t = this;
				while ((object)t.m_parent != null)
					t = t.m_parent;
				return t;
			}
		}

		public int childCount { get { return m_children.Count; } }

		public Transform GetChild(int index)
		{
			return m_children[index];
		}

		// a child by name, or a path of names ("a/b/c"); inactive children too
		public Transform Find(string name)
		{
			Transform t = this;
			foreach (string part in name.Split('/'))
			{
				if (part.Length == 0)
					continue;
				Transform next = null;
				foreach (Transform child in t.m_children)
					if (child.name == part)
					{
						next = child;
						break;
					}
				if ((object)next == null)
					return null;
				t = next;
			}
			return t;
		}

		public Transform FindChild(string name)
		{
			return Find(name);
		}

		// by index, as Unity does: a child that leaves during the loop shifts the others
		public IEnumerator GetEnumerator()
		{
			for (int i = 0; i < m_children.Count; i++)
				yield return m_children[i];
		}

		//----------------------------------------------------------------------------------------------------------------
		// Local and world values
		//----------------------------------------------------------------------------------------------------------------
		public Vector3 localPosition
		{
			get { return m_localPosition; }
			set { m_localPosition = value; }
		}

		public Quaternion localRotation
		{
			get { return m_localRotation; }
			set { m_localRotation = value; }
		}

		public Vector3 localScale
		{
			get { return m_localScale; }
			set { m_localScale = value; }
		}

		public Vector3 position
		{
			get { return (object)m_parent == null ? m_localPosition : m_parent.TransformPoint(m_localPosition); }
			set { m_localPosition = (object)m_parent == null ? value : m_parent.InverseTransformPoint(value); }
		}

		public Quaternion rotation
		{
			get { return (object)m_parent == null ? m_localRotation : m_parent.rotation * m_localRotation; }
			set { m_localRotation = (object)m_parent == null ? value : Quaternion.Inverse(m_parent.rotation) * value; }
		}

		/// <summary>
		/// Read-only here; in Unity forward can also be set, which turns the transform to face the
		/// given vector.
		/// </summary>
		public Vector3 forward
		{
			get { return rotation * Vector3.forward; }
		}

		// the world scale, ignoring skew (as Unity's lossyScale)
		internal Vector3 lossyScale
		{
			get
			{
				// Parent scales are multiplied axis by axis, ignoring the parents' rotations.
				// Under a rotated, non-uniformly scaled parent this differs from Unity's
				// lossyScale, which takes rotation into account.
				Vector3 s = m_localScale;
				for (Transform t = m_parent; (object)t != null; t = t.m_parent)
					s = new Vector3(s.x * t.m_localScale.x, s.y * t.m_localScale.y, s.z * t.m_localScale.z);
				return s;
			}
		}

		internal Matrix4x4 localToWorldMatrix
		{
			get
			{
				Matrix4x4 local = Matrix4x4.TRS(m_localPosition, m_localRotation, m_localScale);
				return (object)m_parent == null ? local : m_parent.localToWorldMatrix * local;
			}
		}

		public Matrix4x4 worldToLocalMatrix
		{
			get { return localToWorldMatrix.inverse; }
		}

		/// <summary>
		/// TransformPoint and InverseTransformPoint are public in Unity but internal here.
		/// </summary>
		internal Vector3 TransformPoint(Vector3 point)
		{
			return localToWorldMatrix.MultiplyPoint(point);
		}

		internal Vector3 InverseTransformPoint(Vector3 point)
		{
			return worldToLocalMatrix.MultiplyPoint(point);
		}
	}
}
