// Stand-in for UnityEngine (Unity 4.x): Animation, the legacy animation player. Nothing is posed; it keeps its
// AnimationStates and advances them each frame (after Update): time moves by deltaTime * speed, a Once (Default)
// state stops at its length and rewinds, Loop/PingPong go on, ClampForever holds at the end and keeps playing;
// fades move weights (CrossFade/Blend); an AnimationEvent of the clip is sent by name (SendMessage with the event)
// when the time passes it. Resources JSON may set `clip`, `animations` (clips), `playAutomatically` and `wrapMode`.
using System.Collections.Generic;

namespace UnityEngine
{
	public sealed class Animation : Behaviour
	{
		AnimationClip m_clip;
		AnimationClip[] m_animations = new AnimationClip[0];
		bool m_playAutomatically = true;
		internal WrapMode m_wrapMode;
		List<AnimationState> m_states = new List<AnimationState>();
		List<int> m_syncedLayers = new List<int>();

		internal Animation()
		{
		}

		public AnimationClip clip { get { return m_clip; } set { m_clip = value; } }
		internal AnimationClip[] animations { get { return m_animations; } set { m_animations = value ?? new AnimationClip[0]; } }
		internal bool playAutomatically { get { return m_playAutomatically; } set { m_playAutomatically = value; } }

		public WrapMode wrapMode
		{
			get { return m_wrapMode; }
			set
			{
				m_wrapMode = value;
				foreach (AnimationState s in m_states)
					s.m_wrapMode = value;
			}
		}

		public AnimationState this[string name]
		{
			get { return Find(name); }
		}

		AnimationState Find(string name)
		{
			foreach (AnimationState s in m_states)
				if (s.m_name == name)
					return s;
			return null;
		}

		//----------------------------------------------------------------------------------------------
		public void AddClip(AnimationClip clip, string newName)
		{
			if (clip == null)
				return;
			AddState(clip, newName, 0f, clip.length);
		}

		// a state over the frames [firstFrame, lastFrame] of the clip
		public void AddClip(AnimationClip clip, string newName, int firstFrame, int lastFrame)
		{
			if (clip == null)
				return;
			float rate = clip.frameRate > 0f ? clip.frameRate : 60f;
			float start = Mathf.Clamp(firstFrame / rate, 0f, clip.length);
			float end = Mathf.Clamp(lastFrame / rate, start, clip.length);
			AddState(clip, newName, start, end - start);
		}

		AnimationState AddState(AnimationClip clip, string name, float start, float length)
		{
			AnimationState s = Find(name);
			if (s == null)
			{
				s = new AnimationState();
				s.m_animation = this;
				s.m_name = name;
				m_states.Add(s);
			}
			s.m_clip = clip;
			s.m_start = start;
			s.m_length = length;
			s.m_wrapMode = m_wrapMode != WrapMode.Default ? m_wrapMode : clip.wrapMode;
			return s;
		}

		//----------------------------------------------------------------------------------------------
		public bool Play()
		{
			if (m_clip == null)
				return false;
			if (Find(m_clip.name) == null)
				AddClip(m_clip, m_clip.name);
			return Play(m_clip.name, PlayMode.StopSameLayer);
		}

		public bool Play(string animation)
		{
			return Play(animation, PlayMode.StopSameLayer);
		}

		// a state already playing goes on from where it is
		internal bool Play(string animation, PlayMode mode)
		{
			AnimationState target = Find(animation);
			if (target == null)
			{
				Debug.LogWarning("The animation state " + animation + " could not be played because it couldn't be found!");
				return false;
			}
			StopOthers(target, mode, 0f);
			target.m_enabled = true;
			target.m_weight = 1f;
			target.m_fadeSpeed = 0f;
			target.m_stopWhenFaded = false;
			return true;
		}

		public void CrossFade(string animation, float fadeLength)
		{
			CrossFade(animation, fadeLength, PlayMode.StopSameLayer);
		}

		// fades the state in and the others (same layer, or all) out over fadeLength seconds
		public void CrossFade(string animation, float fadeLength, PlayMode mode)
		{
			AnimationState target = Find(animation);
			if (target == null)
			{
				Debug.LogWarning("The animation state " + animation + " could not be played because it couldn't be found!");
				return;
			}
			if (fadeLength <= 0f)
			{
				Play(animation, mode);
				return;
			}
			StopOthers(target, mode, fadeLength);
			if (!target.m_enabled)
			{
				target.m_enabled = true;
				target.m_weight = 0f;
			}
			FadeTo(target, 1f, fadeLength, false);
		}

		// fades the state's weight toward targetWeight over fadeLength seconds; other states are left alone
		public void Blend(string animation, float targetWeight, float fadeLength)
		{
			AnimationState target = Find(animation);
			if (target == null)
			{
				Debug.LogWarning("The animation state " + animation + " could not be played because it couldn't be found!");
				return;
			}
			if (!target.m_enabled)
			{
				target.m_enabled = true;
				target.m_weight = 0f;
			}
			FadeTo(target, targetWeight, fadeLength, false);
		}

		void FadeTo(AnimationState s, float weight, float fadeLength, bool stopWhenFaded)
		{
			s.m_targetWeight = weight;
			s.m_stopWhenFaded = stopWhenFaded;
			if (fadeLength <= 0f)
			{
				s.m_weight = weight;
				s.m_fadeSpeed = 0f;
				if (stopWhenFaded && weight <= 0f)
					s.Stop();
				return;
			}
			s.m_fadeSpeed = Mathf.Max(Mathf.Abs(weight - s.m_weight), 1e-4f) / fadeLength;
		}

		void StopOthers(AnimationState target, PlayMode mode, float fadeLength)
		{
			foreach (AnimationState s in m_states)
			{
				if (s == target || !s.m_enabled)
					continue;
				if (mode == PlayMode.StopSameLayer && s.m_layer != target.m_layer)
					continue;
				if (fadeLength > 0f)
					FadeTo(s, 0f, fadeLength, true);
				else
					s.Stop();
			}
		}

		public bool IsPlaying(string name)
		{
			AnimationState s = Find(name);
			return s != null && s.m_enabled;
		}

		public void Stop()
		{
			foreach (AnimationState s in m_states)
				s.Stop();
		}

		// poses the objects at the states' current times: nothing is posed here
		public void Sample()
		{
		}

		// the playing states of the layer keep one normalized time (the heaviest one's)
		public void SyncLayer(int layer)
		{
			if (!m_syncedLayers.Contains(layer))
				m_syncedLayers.Add(layer);
		}

		//----------------------------------------------------------------------------------------------
		// the frame
		//----------------------------------------------------------------------------------------------
		internal override void EngineAwake()
		{
			foreach (AnimationClip c in m_animations)
				if (c != null && Find(c.name) == null)
					AddClip(c, c.name);
			if (m_clip != null && Find(m_clip.name) == null)
				AddClip(m_clip, m_clip.name);
			if (m_playAutomatically && m_clip != null && enabled)
				Play();
		}

		internal override void OnCopied(Component original)
		{
			Animation source = (Animation)original;
			m_states = new List<AnimationState>();
			foreach (AnimationState s in source.m_states)
				m_states.Add(s.CopyFor(this));
			m_syncedLayers = new List<int>(source.m_syncedLayers);
		}

		internal override void EngineUpdate()
		{
			if (!enabled)
				return;
			float dt = Time.deltaTime;
			foreach (AnimationState s in m_states.ToArray())
			{
				if (!s.m_enabled)
					continue;
				Advance(s, dt);
			}
			foreach (int layer in m_syncedLayers)
				Sync(layer);
		}

		void Advance(AnimationState s, float dt)
		{
			// fade
			if (s.m_fadeSpeed > 0f)
			{
				float step = s.m_fadeSpeed * dt;
				if (Mathf.Abs(s.m_targetWeight - s.m_weight) <= step)
				{
					s.m_weight = s.m_targetWeight;
					s.m_fadeSpeed = 0f;
					if (s.m_stopWhenFaded && s.m_weight <= 0f)
					{
						s.Stop();
						return;
					}
				}
				else
				{
					s.m_weight += s.m_weight < s.m_targetWeight ? step : -step;
				}
			}

			float before = s.m_time;
			float after = before + dt * s.m_speed;
			s.m_time = after;
			WrapMode wrap = s.EffectiveWrapMode();
			bool once = wrap == WrapMode.Default || wrap == WrapMode.Once;
			SendEvents(s, before, once || wrap == WrapMode.ClampForever ? Mathf.Min(after, s.m_length) : after, wrap);
			if (!s.m_enabled || (object)s.m_animation != (object)this)
				return;		// an event handler stopped it or removed it
			if (once && s.m_speed >= 0f && s.m_time >= s.m_length)
				s.Stop();
			else if (once && s.m_speed < 0f && s.m_time <= 0f)
				s.Stop();
		}

		// the events whose time lies in (from, to], every loop passed included
		void SendEvents(AnimationState s, float from, float to, WrapMode wrap)
		{
			if (s.m_clip == null || s.m_clip.events.Count == 0 || to <= from || (s.m_weight <= 0f && s.m_fadeSpeed <= 0f))
				return;
			float length = s.m_length;
			bool loops = wrap == WrapMode.Loop || wrap == WrapMode.PingPong;
			List<AnimationEvent> events = new List<AnimationEvent>();
			foreach (AnimationEvent e in s.m_clip.events)
			{
				float local = e.time - s.m_start;
				if (local < 0f || local > length)
					continue;
				if (!loops || length <= 0f)
				{
					if (local > from && local <= to)
						events.Add(e);
					continue;
				}
				// each loop k: the event is at k * length + local
				int k = (int)System.Math.Floor((from - local) / length) + 1;
				for (float at = k * length + local; at <= to; at += length)
					if (at > from)
						events.Add(e);
			}
			foreach (AnimationEvent e in events)
				UnityPlayer.SendMessage(gameObject, e.functionName, e, false);
		}

		void Sync(int layer)
		{
			AnimationState lead = null;
			foreach (AnimationState s in m_states)
				if (s.m_enabled && s.m_layer == layer && (lead == null || s.m_weight > lead.m_weight))
					lead = s;
			if (lead == null)
				return;
			float n = lead.normalizedTime;
			foreach (AnimationState s in m_states)
				if (s != lead && s.m_enabled && s.m_layer == layer)
					s.normalizedTime = n;
		}
	}
}
