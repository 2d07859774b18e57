// Stand-in for UnityEngine (Unity 4.x): AudioSource, plays clips silently: its time advances each frame in real
// time (sound is not slowed by timeScale); a clip that is not looping stops at its length; a one-shot keeps the
// source playing until it ends. Disabling the source stops it.
using System.Collections.Generic;

namespace UnityEngine
{
	public sealed class AudioSource : Behaviour
	{
		AudioClip m_clip;
		float m_volume = 1f;
		bool m_loop;
		bool m_mute;
		bool m_playOnAwake = true;
		float m_maxDistance = 500f;
		float m_time;
		bool m_playing;
		bool m_paused;
		List<float> m_oneShots = new List<float>();		// time left of each one-shot
		float m_lastRealtime = -1f;

		internal AudioSource()
		{
		}

		public AudioClip clip { get { return m_clip; } set { m_clip = value; } }
		public float volume { get { return m_volume; } set { m_volume = Mathf.Clamp01(value); } }
		public bool loop { get { return m_loop; } set { m_loop = value; } }
		public bool mute { get { return m_mute; } set { m_mute = value; } }
		public bool playOnAwake { get { return m_playOnAwake; } set { m_playOnAwake = value; } }
		public float maxDistance { get { return m_maxDistance; } set { m_maxDistance = value; } }
		public float time { get { return m_time; } set { m_time = value; } }

		public bool isPlaying { get { return (m_playing && !m_paused) || m_oneShots.Count > 0; } }

		public void Play()
		{
			if (m_clip == null)
				return;
			if (!m_paused)
				m_time = 0f;
			m_playing = true;
			m_paused = false;
		}

		public void Pause()
		{
			if (m_playing)
				m_paused = true;
		}

		public void Stop()
		{
			m_playing = false;
			m_paused = false;
			m_time = 0f;
			m_oneShots.Clear();
		}

		/// <summary>
		/// volumeScale is ignored in this stub, which only counts down the clip's length; Unity
		/// scales the one-shot's loudness by it.
		/// </summary>
		public void PlayOneShot(AudioClip clip, float volumeScale)
		{
			if (clip == null)
				return;
			m_oneShots.Add(clip.length);
		}

		//----------------------------------------------------------------------------------------------
		internal override void EngineAwake()
		{
			if (m_playOnAwake && enabled)
				Play();
		}

		internal override void OnCopied(Component original)
		{
			m_oneShots = new List<float>();
			m_playing = false;
			m_paused = false;
			m_time = 0f;
			m_lastRealtime = -1f;
		}

		internal override void EngineUpdate()
		{
			float now = Time.realtimeSinceStartup;
			float dt = m_lastRealtime < 0f ? 0f : now - m_lastRealtime;
			m_lastRealtime = now;
			if (!enabled)
			{
				if (m_playing || m_oneShots.Count > 0)
					Stop();
				return;
			}
			for (int i = m_oneShots.Count - 1; i >= 0; i--)
			{
				m_oneShots[i] -= dt;
				if (m_oneShots[i] <= 0f)
					m_oneShots.RemoveAt(i);
			}
			if (!m_playing || m_paused)
				return;
			m_time += dt;
			float length = m_clip != null ? m_clip.length : 0f;
			if (m_time >= length)
			{
				if (m_loop && length > 0f)
					m_time %= length;
				else
				{
					m_playing = false;
					m_time = 0f;
				}
			}
		}
	}
}
