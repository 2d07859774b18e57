// Stand-in for UnityEngine (Unity 4.x): CapsuleCollider, a capsule along the local y axis (bounds only).
namespace UnityEngine
{
	public class CapsuleCollider : Collider
	{
		Vector3 m_center;
		float m_radius = 0.5f;
		float m_height = 2f;

		public Vector3 center { get { return m_center; } set { m_center = value; } }
		public float radius { get { return m_radius; } set { m_radius = value; } }
		public float height { get { return m_height; } set { m_height = value; } }

		/// <summary>
		/// Always along local y: Unity's direction setting, which can lay the capsule along x or z,
		/// has no counterpart here.
		/// </summary>
		internal override Bounds LocalBox()
		{
			float diameter = m_radius * 2f;
			return new Bounds(m_center, new Vector3(diameter, Mathf.Max(m_height, diameter), diameter));
		}
	}
}
