/*
 * Component that pushes a rigidbody entering its trigger with an impulse. SetCapsuleColliderParams
 * adds a capsule collider and records its shape for the cast, and SetImpulse sets the strength;
 * until a positive impulse is set, entries are ignored. On entry it casts the capsule along the
 * body's velocity, and on a hit it pushes the body against that surface's normal; otherwise it
 * pushes the body away from the capsule centre.
 */
using System;
using UnityEngine;

namespace dr
{
    public class Kicker : MonoBehaviour
    {
        private float m_impulse;
        private Vector3 m_center;
        private float m_radius;
        private float m_height;

        //! @cond Doxygen_Suppress
        void Awake()
        {
            m_impulse = 0.0f;
            m_center = Vector3.zero;
            m_radius = 0.0f;
        }
        //! @endcond

        // public functions
        public void SetCapsuleColliderParams(float radius, float height, Vector3 center)
        {
            // Each call adds another CapsuleCollider rather than reusing one, and the last call's
            // values are the ones used by the cast.
            CapsuleCollider collider = gameObject.AddComponent<CapsuleCollider>();
            if (!collider)
                return;

            collider.radius = radius;
            collider.height = height;
            collider.center = center;
            m_center = center;
            m_radius = radius;
            m_height = height;
        }

        public void SetImpulse(float impulse) { m_impulse = impulse; }

        // unity collider events
        //! @cond Doxygen_Suppress
        void OnTriggerEnter(Collider c)
        {
            if (m_impulse <= 0.0f)
                return;
            Rigidbody r = c.GetComponent<Rigidbody>();
            if (!r)
                return;

            RaycastHit wallHit;
            // Offset from the capsule centre to each end sphere centre: height 2 and radius 0.5
            // give 0.5 up and down, clamped to 0 when the capsule is a sphere.
            Vector3 halfSegment = Vector3.up * Mathf.Max(m_height * 0.5f - m_radius, 0.0f);
            if (Physics.CapsuleCast(transform.position + m_center - halfSegment, transform.position + m_center + halfSegment,
                    m_radius, r.velocity.normalized, out wallHit))
            {
                // The push points opposite the hit surface's normal, the same force mode and
                // strength as the fallback push.
                r.AddForce(-wallHit.normal * m_impulse, ForceMode.Impulse);
                return;
            }

            // The fallback direction runs from the capsule centre in world position to the body's
            // centre of mass.
            Vector3 dir = r.worldCenterOfMass - transform.position - m_center;
            dir.Normalize();
            r.AddForce(dir * m_impulse, ForceMode.Impulse);
        }

        //! @endcond
    }
}
