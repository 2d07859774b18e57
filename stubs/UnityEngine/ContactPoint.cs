// Stand-in for UnityEngine (Unity 4.x): ContactPoint, one point of a collision.
namespace UnityEngine
{
	public struct ContactPoint
	{
		Vector3 m_Point;
		Vector3 m_Normal;
		Collider m_OtherCollider;

		internal ContactPoint(Vector3 point, Vector3 normal, Collider otherCollider)
		{
			m_Point = point;
			m_Normal = normal;
			m_OtherCollider = otherCollider;
		}

		public Vector3 point { get { return m_Point; } }
		// points away from the other collider, towards the receiver
		public Vector3 normal { get { return m_Normal; } }
	}
}
