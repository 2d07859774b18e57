// Stand-in for UnityEngine (Unity 4.x): ParticleSystem (Shuriken), timed and not drawn: Play starts it; it plays
// while it emits (duration, or for ever when looping) and until the last particles die (startLifetime later).
// Resources JSON may set duration/loop/playOnAwake/startLifetime.
namespace UnityEngine
{
	public sealed class ParticleSystem : Component
	{
		float m_duration = 5f;
		bool m_loop = true;
		bool m_playOnAwake = true;
		float m_startLifetime = 5f;
		bool m_playing;
		float m_time;

		internal ParticleSystem()
		{
		}

		public float duration { get { return m_duration; } internal set { m_duration = value; } }
		internal bool loop { get { return m_loop; } set { m_loop = value; } }
		internal bool playOnAwake { get { return m_playOnAwake; } set { m_playOnAwake = value; } }
		internal float startLifetime { get { return m_startLifetime; } set { m_startLifetime = value; } }

		public bool isPlaying { get { return m_playing; } }

		public void Play()
		{
			if (!m_playing)
				m_time = 0f;
			m_playing = true;
		}

		internal override void EngineAwake()
		{
			if (m_playOnAwake)
				Play();
		}

		internal override void OnCopied(Component original)
		{
			m_playing = false;
			m_time = 0f;
		}

		internal override void EngineUpdate()
		{
			if (!m_playing)
				return;
			m_time += Time.deltaTime;
			if (!m_loop && m_time >= m_duration + m_startLifetime)
			{
				m_playing = false;
				m_time = 0f;
			}
		}
	}
}
