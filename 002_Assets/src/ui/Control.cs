/*
 * Base for touch-driven UI controls. Each touch handler returns whether the control took the
 * touch: by default it takes none, its touch rect is empty and focus changes are ignored.
 * EventHandler is the callback type that GameButton fires on a completed press.
 */
using System;
using UnityEngine;

namespace ui
{
	public class Control : ControlBase
	{
		public delegate void EventHandler( Event e );
        public virtual Rect touchRect { get { return new Rect( 0f, 0f, 0f, 0f ); } }
		public virtual bool OnTouchBegin( int x, int y ) { return false; }
		public virtual bool OnTouchMove( int x, int y ) { return false; }
		public virtual bool OnTouchEnd( int x, int y ) { return false; }
		public virtual bool OnTouchAbort( int x, int y ) { return false; }
		public virtual void OnFocusGet() {}
		public virtual void OnFocusLost() {}
	}		
}
