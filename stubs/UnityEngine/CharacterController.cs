// Stand-in for UnityEngine (Unity 4.x): CharacterController, a capsule moved by Move. Plain physics: the move is
// made as asked, except that the capsule stops on the top of a solid collider it comes down onto (steps up to
// stepOffset are climbed); isGrounded tells whether the last move ended standing on one. Touching a solid collider
// sends OnControllerColliderHit; entering and leaving triggers sends OnTriggerEnter/OnTriggerExit.
namespace UnityEngine
{
	public class CharacterController : Collider
	{
		Vector3 m_center;
		float m_radius = 0.5f;
		float m_height = 2f;
		float m_stepOffset = 0.3f;
		bool m_isGrounded;
		float m_fallSpeed;		// SimpleMove's gravity

		public Vector3 center { get { return m_center; } set { m_center = value; } }
		public float radius { get { return m_radius; } set { m_radius = value; } }
		public float height { get { return m_height; } set { m_height = value; } }
		public float stepOffset { get { return m_stepOffset; } set { m_stepOffset = value; } }
		public bool isGrounded { get { return m_isGrounded; } }

		internal override Bounds LocalBox()
		{
			float diameter = m_radius * 2f;
			return new Bounds(m_center, new Vector3(diameter, Mathf.Max(m_height, diameter), diameter));
		}

		public CollisionFlags Move(Vector3 motion)
		{
			CollisionFlags flags = CollisionFlags.None;
			Transform t = transform;
			Bounds before = bounds;
			t.position = t.position + motion;
			m_isGrounded = false;
			if (!enabled)
				return flags;

			Bounds after = bounds;
			float bottomBefore = before.min.y;
			Collider ground = null;
			float groundTop = float.NegativeInfinity;
			foreach (Collider other in UnityPlayer.LiveComponents<Collider>())
			{
				if ((object)other == (object)this || !other.enabled || other.isTrigger || Physics.SameBody(this, null, other))
					continue;
				if (Physics.GetIgnoreLayerCollision(gameObject.layer, other.gameObject.layer))
					continue;
				Bounds ob = other.bounds;
				// under the capsule's footprint?
				if (after.max.x < ob.min.x || after.min.x > ob.max.x || after.max.z < ob.min.z || after.min.z > ob.max.z)
					continue;
				float top = ob.max.y;
				// came down onto it (or stands within a step of its top) this move
				if (motion.y <= 0f && top <= bottomBefore + m_stepOffset && top >= after.min.y - 1e-4f && top > groundTop)
				{
					ground = other;
					groundTop = top;
				}
			}
			if (ground != null)
			{
				Vector3 p = t.position;
				p.y += groundTop - after.min.y;
				t.position = p;
				m_isGrounded = true;
				flags |= CollisionFlags.Below;
				Vector3 foot = bounds.center;
				foot.y = groundTop;
				UnityPlayer.SendMessage(gameObject, "OnControllerColliderHit", new ControllerColliderHit(ground, foot, Vector3.up), false);
			}
			Physics.UpdateContacts(this, null, null);
			return flags;
		}

		// moves at speed (units per second) this frame, y ignored, with gravity; true when grounded
		public bool SimpleMove(Vector3 speed)
		{
			float dt = Time.deltaTime;
			if (m_isGrounded)
				m_fallSpeed = 0f;
			m_fallSpeed += Physics.gravity.y * dt;
			Move(new Vector3(speed.x * dt, m_fallSpeed * dt, speed.z * dt));
			return m_isGrounded;
		}
	}
}
