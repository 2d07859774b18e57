// Stand-in for UnityEngine (Unity 4.x): RaycastHit, what a physics query hit.
namespace UnityEngine
{
	public struct RaycastHit
	{
		internal Vector3 m_Point;
		internal Vector3 m_Normal;
		internal float m_Distance;
		internal Collider m_Collider;

		public Vector3 point { get { return m_Point; } }
		public Vector3 normal { get { return m_Normal; } }
		public Collider collider { get { return m_Collider; } }
		public Transform transform { get { return m_Collider != null ? m_Collider.transform : null; } }
		// meshes are not hit triangle by triangle here (the box of the collider is)
		public int triangleIndex { get { return -1; } }
		internal float distance { get { return m_Distance; } }
	}
}
