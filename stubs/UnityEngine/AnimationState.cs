// Stand-in for UnityEngine (Unity 4.x): AnimationState, one clip playing (or not) on an Animation: its time, speed,
// weight, layer and wrap mode. The Animation advances it each frame (Animation.EngineUpdate).
namespace UnityEngine
{
	public sealed class AnimationState : TrackedReference
	{
		internal Animation m_animation;
		internal string m_name;
		internal AnimationClip m_clip;
		internal float m_start;			// where the state's range starts in the clip (AddClip with frames)
		internal float m_length;
		internal bool m_enabled;
		internal float m_time;
		internal float m_speed = 1f;
		internal float m_weight;
		internal int m_layer;
		internal WrapMode m_wrapMode;
		internal AnimationBlendMode m_blendMode;
		// a fade (CrossFade/Blend): weight moves toward m_targetWeight at m_fadeSpeed per second; reaching 0 stops
		internal float m_targetWeight;
		internal float m_fadeSpeed;
		internal bool m_stopWhenFaded;

		internal AnimationState()
		{
		}

		internal override bool IsAlive()
		{
			return m_animation;
		}

		public string name { get { return m_name; } }
		public AnimationClip clip { get { return m_clip; } }
		public float length { get { return m_length; } }

		public bool enabled
		{
			get { return m_enabled; }
			set { m_enabled = value; }
		}

		public float time { get { return m_time; } set { m_time = value; } }

		public float normalizedTime
		{
			get { return m_length > 0f ? m_time / m_length : 0f; }
			set { m_time = value * m_length; }
		}

		public float speed { get { return m_speed; } set { m_speed = value; } }

		public float weight
		{
			get { return m_weight; }
			set { m_weight = value; m_fadeSpeed = 0f; }
		}

		public int layer { get { return m_layer; } set { m_layer = value; } }
		public WrapMode wrapMode { get { return m_wrapMode; } set { m_wrapMode = value; } }
		public AnimationBlendMode blendMode { get { return m_blendMode; } set { m_blendMode = value; } }

		// nothing is posed: the mixing transform is only accepted
		public void AddMixingTransform(Transform mix)
		{
		}

		// the wrap mode in effect: the state's, else the clip's, else the Animation's
		internal WrapMode EffectiveWrapMode()
		{
			if (m_wrapMode != WrapMode.Default)
				return m_wrapMode;
			if (m_clip != null && m_clip.wrapMode != WrapMode.Default)
				return m_clip.wrapMode;
			return m_animation != null ? m_animation.m_wrapMode : WrapMode.Default;
		}

		internal void Stop()
		{
			m_enabled = false;
			m_time = 0f;
			m_fadeSpeed = 0f;
			m_stopWhenFaded = false;
		}

		internal AnimationState CopyFor(Animation owner)
		{
			AnimationState copy = (AnimationState)MemberwiseClone();
			copy.m_animation = owner;
			return copy;
		}
	}
}
