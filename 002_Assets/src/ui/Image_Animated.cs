/*
 * Plays a frame animation by building one Image per style frame, all at the same position, and
 * keeping at most one of them visible. The owner drives time by calling ManualUpdate with the
 * elapsed seconds. ManualUpdate turns the accumulated time into a frame index and wraps or stops
 * at the end. Show then sets every frame's visibility from m_visible, m_complete and the current
 * index.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace ui
{
	//------------------------------------------------------------------------------------------
	// an animation: the _Frames images shown one after another at _FPS frames a second, at
	// _Position; it loops when _Loop, otherwise it hides after the last frame (complete)
	//------------------------------------------------------------------------------------------
	public class Image_Animated : ControlBase
	{
		[Serializable]
		public class InspectorParams
		{
			public dr.ui.Style_Image[] _Frames;
			public InspectorPos _Position;
			public float _FPS;
			public bool _Loop;

			public InspectorParams()
			{
				_Frames = new dr.ui.Style_Image[0];
				_Position = new InspectorPos();
			}
		}

		private List<Image> m_frames = new List<Image>();
		private float m_fps;
		private bool m_loop;
		private float m_time;
		private int m_currentFrame;
		private bool m_complete;
		private bool m_visible = true;
		private Rect m_rect;

		//------------------------------------------------------------------------------------------
		public Image_Animated(InspectorParams param, Rect relative, Renderer2D renderer)
		{
			if (renderer == null || param == null || param._Frames == null) return;

			// A _FPS of zero or less becomes 1 frame a second, which also keeps the division in
			// ManualUpdate away from zero.
			m_fps = param._FPS > 0 ? param._FPS : 1f;
			m_loop = param._Loop;

			foreach (dr.ui.Style_Image frame in param._Frames)
			{
				Image img = new Image(Image.InspectorParams2.Create(frame, param._Position), relative, renderer);
				// rect reports the first frame's rect, even when that frame's style was missing
				// and its rect stayed empty.
				if (m_frames.Count == 0) m_rect = img.rect;
				m_frames.Add(img);
			}

			Show();
		}

		//------------------------------------------------------------------------------------------
		public bool complete
		{
			get { return m_complete; }
		}

		//------------------------------------------------------------------------------------------
		public int currentFrame
		{
			get { return m_currentFrame; }
		}

		//------------------------------------------------------------------------------------------
		public override Rect rect
		{
			get { return m_rect; }
		}

		//------------------------------------------------------------------------------------------
		public override bool visible
		{
			set
			{
				m_visible = value;
				Show();
			}
		}

		//------------------------------------------------------------------------------------------
		public void ManualUpdate(float dt)
		{
			if (m_complete || m_frames.Count == 0) return;

			m_time += dt;

			// At 10 fps with 5 frames and m_time 0.53, frame is 5, past the last one. Looping
			// takes 0.5 s off (m_time 0.03) and shows frame 0. Without looping, frame 4 is kept
			// and the animation is complete, which Show turns into all frames hidden.
			int frame = (int)(m_time * m_fps);
			if (frame >= m_frames.Count)
			{
				if (m_loop)
				{
					// Only one cycle is taken off per call. With m_time 1.23, m_time drops to 0.73
					// while frame 12 % 5 gives 2, and the next call takes off another cycle.
					m_time -= m_frames.Count / m_fps;
					frame %= m_frames.Count;
				}
				else
				{
					frame = m_frames.Count - 1;
					m_complete = true;
				}
			}

			m_currentFrame = frame;
			Show();
		}

		//------------------------------------------------------------------------------------------
		private void Show()
		{
			for (int i = 0; i < m_frames.Count; i++)
			{
				m_frames[i].visible = m_visible && !m_complete && i == m_currentFrame;
			}
		}
	}
}
