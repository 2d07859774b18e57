using System;
using UnityEngine;
using dr.render;

namespace ui
{
	//------------------------------------------------------------------------------------------
	// the turn hint of the HUD: blinks before a turn (uvTouchMode when the player turns by
	// tapping, uvDefault when by swiping), shows uvActivated once the turn is taken. The HUD
	// reads its touchRect and handles the touches itself.
	//------------------------------------------------------------------------------------------
	public class TurnButton : Control
	{
		[Serializable]
		public class InspectorParams
		{
			public InspectorRect rect;
			public dr.render.ResourceTexture texture;
			public Rect uvDefault;
			public Rect uvTouchMode;
			public Rect uvActivated;
			public float blinkPeriod;
			public int _Order;
			public bool touchMode;

			public InspectorParams()
			{
				rect = new InspectorRect();
			}
		}

		private Rect m_rect;
		private Rect m_touchRect;
		private Renderer2D.Quad m_quad;
		private Rect m_uv;
		private Rect m_uvActivated;
		private float m_blinkPeriod;
		private float m_time;
		private bool m_visible = true;
		private bool m_activated;
		private bool m_realTime;

		//------------------------------------------------------------------------------------------
		public TurnButton(InspectorParams param, Renderer2D renderer, EventHandler eventHandler, Event e)
		{
			if (renderer == null || param == null || param.rect == null) return;

			m_rect = UI.CalcRect(param.rect);
			m_touchRect = UI.CalcTouchRect(m_rect);
			m_blinkPeriod = param.blinkPeriod;

			if (param.texture == null) return;

			m_uv = UI.CalcUVRect(param.touchMode ? param.uvTouchMode : param.uvDefault, param.texture);
			m_uvActivated = UI.CalcUVRect(param.uvActivated, param.texture);

			m_quad = renderer.CreateQuad(param.texture, param._Order);
			if (m_quad == null) return;

			m_quad.rect = m_rect;
			m_quad.uv = m_uv;
			m_quad.visible = true;
		}

		//------------------------------------------------------------------------------------------
		public override Rect rect
		{
			get { return m_rect; }
		}

		//------------------------------------------------------------------------------------------
		public override Rect touchRect
		{
			get { return m_touchRect; }
		}

		//------------------------------------------------------------------------------------------
		public void SetVisible(bool visible)
		{
			if (m_visible == visible) return;

			m_visible = visible;
			m_time = 0;

			if (m_quad != null) m_quad.visible = visible;
		}

		//------------------------------------------------------------------------------------------
		public void SetActivated()
		{
			m_activated = true;
			m_visible = true;

			if (m_quad != null)
			{
				m_quad.uv = m_uvActivated;
				m_quad.visible = true;
			}
		}

		//------------------------------------------------------------------------------------------
		public void Reset()
		{
			m_activated = false;
			m_time = 0;

			if (m_quad != null)
			{
				m_quad.uv = m_uv;
				m_quad.visible = m_visible;
			}
		}

		//------------------------------------------------------------------------------------------
		// the blinking runs with the real time, not the game time (for the tutorial, which slows
		// the game down)
		//------------------------------------------------------------------------------------------
		public void UseRealTime()
		{
			m_realTime = true;
		}

		//------------------------------------------------------------------------------------------
		public void ManualUpdate()
		{
			if (!m_visible || m_activated || m_blinkPeriod <= 0) return;

			m_time += m_realTime ? dri.App.realDeltaTime : dri.App.gameDeltaTime;

			bool on = ((int)(m_time / m_blinkPeriod) % 2) == 0;

			if (m_quad != null) m_quad.visible = on;
		}
	}
}
