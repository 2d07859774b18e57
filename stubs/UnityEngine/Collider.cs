// Stand-in for UnityEngine (Unity 4.x): Collider, the base of the collision shapes. Its world bounds are the
// axis-aligned box around its shape's local box placed by the transform; queries and contacts use them.
namespace UnityEngine
{
	public class Collider : Component
	{
		bool m_enabled = true;
		bool m_isTrigger;

		public bool enabled { get { return m_enabled; } set { m_enabled = value; } }
		public bool isTrigger { get { return m_isTrigger; } set { m_isTrigger = value; } }

		// the shape's box in the transform's local space
		internal virtual Bounds LocalBox()
		{
			return new Bounds(Vector3.zero, Vector3.zero);
		}

		public Bounds bounds
		{
			get { return WorldBox(transform, LocalBox()); }
		}

		internal static Bounds WorldBox(Transform t, Bounds local)
		{
			Matrix4x4 m = t.localToWorldMatrix;
			Vector3 lo = local.min, hi = local.max;
			Bounds world = new Bounds(m.MultiplyPoint(lo), Vector3.zero);
			for (int i = 1; i < 8; i++)
			{
				Vector3 corner = new Vector3((i & 1) != 0 ? hi.x : lo.x, (i & 2) != 0 ? hi.y : lo.y, (i & 4) != 0 ? hi.z : lo.z);
				world.Encapsulate(m.MultiplyPoint(corner));
			}
			return world;
		}

		// the rigidbody this collider moves with (on its object or a parent)
		internal Rigidbody attachedRigidbody
		{
			get
			{
				for (Transform t = transform; (object)t != null; t = t.m_parent)
				{
					Rigidbody body = t.gameObject.GetComponent<Rigidbody>();
					if (body != null)
						return body;
				}
				return null;
			}
		}

		// a ray against this collider alone (whatever its layer)
		public bool Raycast(Ray ray, out RaycastHit hitInfo, float distance)
		{
			return Physics.SweepBox(this, ray.origin, Vector3.zero, ray.direction, distance, false, out hitInfo);
		}
	}
}
