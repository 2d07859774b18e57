/*
 * Spawns particle effects attached to a transform and tracks them until they finish. ManualUpdate
 * must be called regularly to destroy finished effects and to drop entries already destroyed
 * elsewhere.
 */
using UnityEngine;
using System.Collections.Generic;

namespace dr
{
    /// <summary>
    /// ParticlePlayer
    /// </summary>
    public class ParticlePlayer
    {
        List<ParticleSystem> m_particles = new List<ParticleSystem>();

        public void PlayParticles(ParticleSystem particlesPrefab, Transform at, Vector3 shift)
        {
            if ( !particlesPrefab || !at )
                return;

            ParticleSystem ps = Object.Instantiate(particlesPrefab, at.position + shift, at.rotation) as ParticleSystem;
            if ( !ps )
                return;

            // Parenting makes the effect follow the transform after it spawns.
            ps.transform.parent = at;
            if ( !ps.isPlaying )
                ps.Play();

            m_particles.Add(ps);
        }

        public void ManualUpdate()
        {
            // Walking backwards lets RemoveAt run without skipping the next entry.
            for ( int i = m_particles.Count - 1; i >= 0; i-- )
            {
                var ps = m_particles[i];
                if ( ps && ps.isPlaying )
                    continue;

                if ( ps )
                    Object.Destroy(ps.gameObject);
                m_particles.RemoveAt(i);
            }
        }
    }
}
