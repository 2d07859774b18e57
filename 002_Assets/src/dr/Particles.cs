/*
 * Fires one-shot particle effects at a position. Each instance is destroyed after its
 * ParticleSystem duration. An instance with neither a ParticleSystem nor a legacy ParticleEmitter
 * is logged and destroyed at once.
 */
using UnityEngine;

namespace dr
{
    /// <summary>
    /// Particles
    /// </summary>
    public class Particles
    {
        public static void EmitParticles(GameObject particlesPrefab, Vector3 pos)
        {
			if (!particlesPrefab)
				return;

			// A prefab with no children is spawned as a whole.
			if (particlesPrefab.transform.childCount == 0)
			{
				InstantiateParticles(particlesPrefab, pos);
				return;
			}

			// Here only the direct children are spawned, each on its own, and the parent prefab is
			// not.
			foreach (Transform t in particlesPrefab.transform)
				InstantiateParticles(t.gameObject, pos);
        }

		static void InstantiateParticles(GameObject particles, Vector3 pos)
		{
			if (!particles)
				return;

			GameObject go = GameObject.Instantiate(particles, pos, Quaternion.identity) as GameObject;
			if (!go)
				return;

			ParticleSystem ps = go.GetComponentInChildren<ParticleSystem>();
			if (ps)
			{
				GameObject.Destroy(go, ps.duration);
				return;
			}

			// A legacy emitter instance is left alive with no timed destroy.
			if (go.GetComponent<ParticleEmitter>())
				return;

			Log.Error("unable to find particle system in " + go.name);
			GameObject.Destroy(go);
		}
	}
}
