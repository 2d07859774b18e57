/*
 * A touch button drawn as one textured quad from a renderer. A touch that starts inside the rect
 * presses the button, and moving on or off the rect toggles the pressed look, which draws the quad
 * 5 units smaller on each side. Releasing inside the rect fires the event handler with the stored
 * event. Hiding the button also disables it, and disabling it aborts an active touch.
 * SetForcePressed holds the pressed look whatever the touch state is.
 */
using System;
using UnityEngine;
using dr.render;

namespace ui
{
	public class GameButton : Control
	{
		[Serializable]
		public class InspectorParams
		{
            public InspectorRect rect;
			public ResourceTexture texture; 
			public Rect uvDefault;
			public int _Order;

			public InspectorParams()
            {
                rect = new InspectorRect();
            }
		}
		
		private Rect m_rect;
        private Rect m_pressedRect;
		private Renderer2D.Quad m_quad;
		private bool m_onTouch;
		private bool m_onButton;
		private EventHandler m_eventHandler;
		private Event m_event;
		private bool m_forcePressed;
		
		public GameButton( InspectorParams param, Renderer2D renderer, EventHandler eventHandler, Event e )
		{
			// On a null renderer, param or texture the button has no quad, so drawing calls are
			// skipped, but touch tracking still runs.
			if ( renderer == null || param == null || param.texture == null ) return; 
			m_eventHandler = eventHandler;
			m_event = e;
			
			m_quad = renderer.CreateQuad( (dr.render.ResourceTexture)param.texture, param._Order );
			if ( m_quad == null ) return;
			
			m_rect = UI.CalcRect( param.rect );
            m_pressedRect = m_rect;

			m_quad.rect = m_rect;
			m_quad.uv = UI.CalcUVRect( param.uvDefault, param.texture );
			
			m_quad.visible = true;
			
            float shrink = 5.0f;
			// A 100-unit-wide rect from 0 to 100 becomes 5 to 95 when pressed.
			m_pressedRect.xMin += shrink;
			m_pressedRect.xMax -= shrink;
			m_pressedRect.yMin += shrink;
			m_pressedRect.yMax -= shrink;
		}
		
		bool m_visible = true;
		bool m_enabled = true;
		
		public override bool enabled
        {
            get { return m_enabled; }
            set
			{
				if ( !value && m_onTouch ) // then touch aborted
				{
					AbortTouch();
				}
				m_enabled = value;
			}
        }
        /// <summary>
        /// The touch rect reported is the shrunk pressed rect, while Pick tests against the full
        /// rect.
        /// </summary>
        public override Rect touchRect { get { return m_pressedRect; } }
		
		public void SetVisible( bool visible )
		{
			if ( m_visible == visible ) return;
			
			m_visible = visible;
			
			if ( m_quad != null )
			{
				m_quad.visible = visible;
			}
			
			// Hidden buttons are disabled too, which aborts any touch in progress.
			enabled = m_visible;
		}
		
		public void SetForcePressed( bool force )
		{
			if ( m_forcePressed == force ) return;
			m_forcePressed = force;
			// Turning force off restores whatever look the current touch position calls for.
			SetRect( force? true : m_onButton );
		}
		
		private bool Pick( int x, int y )
		{
			if ( !m_visible ) return false;
			
			return m_rect.Contains( new Vector2( (float)x, (float)y ) );
		}
		
		public override bool OnTouchBegin( int x, int y )
		{
			if ( !m_enabled ) return false;
			// A new touch begun during an unfinished one first aborts the old one.
			if ( m_onTouch )
			{
				OnTouchAbort( x, y );
				m_onTouch = false;
			}
			
			if ( !Pick( x, y ) ) return false;
			
			m_onTouch = true;
            SetOnButton( true );
			
			return true;
		}
		
		public override bool OnTouchMove( int x, int y )
		{
			if ( !m_enabled ) return false;
			
			bool onButton = Pick( x, y );
			
			SetOnButton( onButton );
			
			// Returns true for as long as this button owns the touch, even while the finger is off
			// it.
			return m_onTouch;
		}
		
		public override bool OnTouchEnd( int x, int y )			
		{
			if ( !m_enabled ) return false;
			
			if ( !m_onTouch ) return false;
			
			m_onTouch = false;
			SetOnButton( false );
			
			// The event fires only when the release point is still inside the full rect.
			if ( m_eventHandler != null && m_event != null && Pick( x, y ) )
			{
				m_eventHandler( m_event );
			}
			
			return true;
		}
		
		public override bool OnTouchAbort( int x, int y )
		{
			if ( !m_enabled ) return false;
			return AbortTouch();
		}
		
		private bool AbortTouch()
		{
			bool touch = m_onTouch;
			m_onTouch = false;
			SetOnButton( false );
			// Reports whether a touch was actually in progress.
			return touch;
		}
		
		private void SetOnButton( bool onButton )
		{
			if ( m_onButton == onButton ) return;
			
			m_onButton = onButton;
			// While forced pressed, hover changes are recorded but do not change the drawn rect.
			if ( !m_forcePressed ) SetRect( m_onButton );
		}
		
		private void SetRect( bool pressed )
		{
            if (m_quad != null) m_quad.rect = pressed ? m_pressedRect : m_rect;
		}
	}
}
