// Stand-in for UnityEngine (Unity 4.x): ParticleEmitter (legacy particles), counted and not drawn: Emit() adds
// between minEmission and maxEmission particles, each living between minEnergy and maxEnergy seconds.
// Resources JSON may set minEmission/maxEmission/minEnergy/maxEnergy.
using System.Collections.Generic;

namespace UnityEngine
{
	public class ParticleEmitter : Component
	{
		float m_minEmission = 50f;
		float m_maxEmission = 50f;
		float m_minEnergy = 3f;
		float m_maxEnergy = 3f;
		List<float> m_energy = new List<float>();	// time left of each live particle

		internal float minEmission { get { return m_minEmission; } set { m_minEmission = value; } }
		internal float maxEmission { get { return m_maxEmission; } set { m_maxEmission = value; } }
		internal float minEnergy { get { return m_minEnergy; } set { m_minEnergy = value; } }
		internal float maxEnergy { get { return m_maxEnergy; } set { m_maxEnergy = value; } }

		public int particleCount { get { return m_energy.Count; } }

		public void Emit()
		{
			int count = Mathf.RoundToInt(Random.Range(m_minEmission, m_maxEmission));
			for (int i = 0; i < count; i++)
				m_energy.Add(Random.Range(m_minEnergy, m_maxEnergy));
		}

		internal override void OnCopied(Component original)
		{
			m_energy = new List<float>();
		}

		/// <summary>
		/// This only ages particles; Unity's emitter also emits every frame while emit is on.
		/// </summary>
		internal override void EngineUpdate()
		{
			float dt = Time.deltaTime;
			for (int i = m_energy.Count - 1; i >= 0; i--)
			{
				m_energy[i] -= dt;
				if (m_energy[i] <= 0f)
					m_energy.RemoveAt(i);
			}
		}
	}
}
