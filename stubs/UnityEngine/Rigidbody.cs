// Stand-in for UnityEngine (Unity 4.x): Rigidbody, plain dynamics: forces change the velocity (by mass and force
// mode); each frame a body that is not kinematic falls with gravity, moves by its velocity and turns by its angular
// velocity, and is pushed out of the solid colliders it runs into (losing the speed into them). Contacts send
// OnCollisionEnter/OnTriggerEnter (Physics.UpdateContacts).
namespace UnityEngine
{
	public class Rigidbody : Component
	{
		Vector3 m_velocity;
		Vector3 m_angularVelocity;
		float m_mass = 1f;
		bool m_isKinematic;

		public Vector3 velocity { get { return m_velocity; } set { m_velocity = value; } }
		public Vector3 angularVelocity { get { return m_angularVelocity; } set { m_angularVelocity = value; } }
		public float mass { get { return m_mass; } set { m_mass = value; } }
		public bool isKinematic { get { return m_isKinematic; } set { m_isKinematic = value; } }

		// the centre of mass is the object's origin
		public Vector3 worldCenterOfMass { get { return transform.position; } }

		Vector3 Change(Vector3 force, ForceMode mode)
		{
			switch (mode)
			{
				case ForceMode.Force: return force * (Time.deltaTime / m_mass);
				case ForceMode.Acceleration: return force * Time.deltaTime;
				case ForceMode.Impulse: return force / m_mass;
				default: return force;
			}
		}

		public void AddForce(Vector3 force, ForceMode mode)
		{
			if (m_isKinematic)
				return;
			m_velocity += Change(force, mode);
		}

		public void AddTorque(Vector3 torque, ForceMode mode)
		{
			if (m_isKinematic)
				return;
			m_angularVelocity += Change(torque, mode);
		}

		public void AddForceAtPosition(Vector3 force, Vector3 position, ForceMode mode)
		{
			AddForce(force, mode);
			AddTorque(Vector3.Cross(position - worldCenterOfMass, force), mode);
		}

		// a push away from the explosion that falls off linearly to nothing at its radius; the explosion's
		// centre is taken upwardsModifier lower, to throw things up
		public void AddExplosionForce(float explosionForce, Vector3 explosionPosition, float explosionRadius, float upwardsModifier, ForceMode mode)
		{
			Vector3 center = worldCenterOfMass;
			Vector3 origin = explosionPosition - new Vector3(0f, upwardsModifier, 0f);
			float distance = Vector3.Distance(center, explosionPosition);
			if (explosionRadius > 0f && distance > explosionRadius)
				return;
			float falloff = explosionRadius > 0f ? 1f - distance / explosionRadius : 1f;
			Vector3 dir = (center - origin).normalized;
			if (dir == Vector3.zero)
				dir = Vector3.up;
			AddForce(dir * (explosionForce * falloff), mode);
		}

		public void MoveRotation(Quaternion rot)
		{
			transform.rotation = rot;
		}

		//----------------------------------------------------------------------------------------------
		internal override void EngineFixedUpdate()
		{
			float dt = Time.deltaTime;
			Transform t = transform;
			if (!m_isKinematic && dt > 0f)
			{
				m_velocity += Physics.gravity * dt;
				t.position = t.position + m_velocity * dt;
				float angle = m_angularVelocity.magnitude * dt * Mathf.Rad2Deg;
				if (angle > 0f)
					t.rotation = Quaternion.AngleAxis(angle, m_angularVelocity) * t.rotation;
			}
			foreach (Collider c in gameObject.GetComponentsInChildren<Collider>())
			{
				if (c.attachedRigidbody != this)
					continue;
				Physics.UpdateContacts(c, this, m_isKinematic ? null : (System.Action<Collider, Bounds>)PushOut);
			}
		}

		void PushOut(Collider other, Bounds otherBounds)
		{
			Rigidbody otherBody = other.attachedRigidbody;
			if (otherBody != null && !otherBody.isKinematic)
				return;		// two moving bodies pass (plain physics)
			Collider own = null;
			foreach (Collider c in gameObject.GetComponentsInChildren<Collider>())
				if (c.enabled && !c.isTrigger && c.bounds.Intersects(otherBounds)) { own = c; break; }
			if (own == null)
				return;
			Vector3 normal;
			Vector3 push = Physics.Separation(own.bounds, otherBounds, out normal);
			transform.position = transform.position + push;
			float into = Vector3.Dot(m_velocity, normal);
			if (into < 0f)
				m_velocity -= normal * into;
		}
	}
}
