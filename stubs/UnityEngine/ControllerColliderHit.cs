// Stand-in for UnityEngine (Unity 4.x): ControllerColliderHit, what OnControllerColliderHit receives when
// CharacterController.Move touches a collider.
namespace UnityEngine
{
	public class ControllerColliderHit
	{
		Collider m_collider;
		Vector3 m_point;
		Vector3 m_normal;

		internal ControllerColliderHit(Collider collider, Vector3 point, Vector3 normal)
		{
			m_collider = collider;
			m_point = point;
			m_normal = normal;
		}

		public Collider collider { get { return m_collider; } }
		public Vector3 point { get { return m_point; } }
		public Vector3 normal { get { return m_normal; } }
	}
}
