/*
 * Keeps precomputed object lists for a sector as hidden serialized fields: physics, decals,
 * particles, auto-pickables and respawns sorted per side. Values assigned through the setters
 * persist with the object and are read back through the getters. inUse is a plain runtime flag
 * that is not serialized.
 */
using UnityEngine;

namespace dr {
	public class SectorPrepared : MonoBehaviour {
		public bool inUse {
			get { return m_inUse; }
			set { m_inUse = value; }
		}
		public GameObject[] PhysicObjects { get { return m_physics; } }
		public GameObject[] DecalObjects { get { return m_decals; } }
		[System.Serializable]
		public class SortedRespawns {
			public Respawn[] respawns;
		}

		[HideInInspector]
		[SerializeField]
		SortedRespawns[] m_respawns;
		[HideInInspector]
		[SerializeField]
		GameObject[] m_physics;
		[HideInInspector]
		[SerializeField]
		GameObject[] m_decals;

		[SerializeField]
		[HideInInspector]
		GameObject[] m_particles;

		[SerializeField]
		[HideInInspector]
		AutoPickable[] m_autoPickables;

		public GameObject[] particles { get { return m_particles; } }
		public AutoPickable[] autoPickables { get { return m_autoPickables; } }

		bool m_inUse;

		/// <summary>
		/// Returns null when nothing is stored or side is outside the stored array.
		/// </summary>
		public Respawn[] GetSortedRespawns(int side) {
			if(m_respawns == null || side < 0 || side >= m_respawns.Length) return null;
			return m_respawns[side].respawns;
		}

		public void SetPhysicObjects(GameObject[] physics) {
			m_physics = physics;
		}

		public void SetDecalObjects(GameObject[] decals) {
			m_decals = decals;
		}

		public void SetParticlesObjects(GameObject[] particles) {
			m_particles = particles;
		}

		public void SetAutoPickables(AutoPickable[] pickables) {
			m_autoPickables = pickables;
		}

		/// <summary>
		/// Accepts sides 0 to 3 only; the array is recreated with four slots when missing or of
		/// another length, which discards respawns stored earlier.
		/// </summary>
		public void SetSortedRespawns(int side, Respawn[] respawns) {
			if(side < 0 || side >= 4) return;
			if(m_respawns == null || m_respawns.Length != 4) m_respawns = new SortedRespawns[4];
			if(m_respawns[side] == null) m_respawns[side] = new SortedRespawns();
			m_respawns[side].respawns = respawns;
		}
    }
}
