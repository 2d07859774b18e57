// Stand-in for UnityEngine (Unity 4.x): ConstantForce, a force applied to the object's Rigidbody every frame.
namespace UnityEngine
{
	public class ConstantForce : Behaviour
	{
		Vector3 m_force;

		public Vector3 force { get { return m_force; } set { m_force = value; } }

		/// <summary>
		/// Applies force only; Unity's ConstantForce also applies relativeForce, torque and
		/// relativeTorque.
		/// </summary>
		internal override void EngineFixedUpdate()
		{
			if (!enabled)
				return;
			Rigidbody body = GetComponent<Rigidbody>();
			if (body != null)
				body.AddForce(m_force, ForceMode.Force);
		}
	}
}
