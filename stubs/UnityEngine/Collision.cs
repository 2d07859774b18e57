// Stand-in for UnityEngine (Unity 4.x): Collision, what OnCollisionEnter receives: the other collider and the contact.
namespace UnityEngine
{
	public class Collision
	{
		Collider m_collider;
		ContactPoint[] m_contacts;

		// own: the bounds of the receiver; other: the bounds of the collider it touched
		internal Collision(Collider other, Bounds own, Bounds otherBounds)
		{
			m_collider = other;
			Vector3 normal;
			Physics.Separation(own, otherBounds, out normal);
			// the middle of the overlap of the two boxes
			Vector3 lo = Vector3.Max(own.min, otherBounds.min);
			Vector3 hi = Vector3.Min(own.max, otherBounds.max);
			m_contacts = new ContactPoint[] { new ContactPoint((lo + hi) * 0.5f, normal, other) };
		}

		public Collider collider { get { return m_collider; } }
		public Rigidbody rigidbody { get { return m_collider.attachedRigidbody; } }
		public Transform transform { get { return m_collider.transform; } }
		public GameObject gameObject { get { return m_collider.gameObject; } }
		public ContactPoint[] contacts { get { return m_contacts; } }
	}
}
