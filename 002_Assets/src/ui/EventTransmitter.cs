/*
 * Adapts a Control to plain delegates. Each touch method forwards its coordinates to the matching
 * delegate in Params and returns that delegate's result, or false when the delegate is null. The
 * enabled flag is only stored and read back. The touch methods forward whatever its value is.
 */
namespace ui
{
	public class EventTransmitter : Control
	{
		public delegate bool OnTouchBeginDelegate( int x, int y );
		public delegate bool OnTouchMoveDelegate( int x, int y );
		public delegate bool OnTouchEndDelegate( int x, int y );
		public delegate bool OnTouchAbortDelegate( int x, int y );
		
		/// <summary>
		/// Any delegate can be left null to ignore that kind of touch.
		/// </summary>
		public struct Params
		{
			public OnTouchBeginDelegate onTouchBeginDelegate;
			public OnTouchMoveDelegate onTouchMoveDelegate;
			public OnTouchEndDelegate  onTouchEndDelegate;
			public OnTouchAbortDelegate onTouchAbortDelegate;
		}
		
		private Params m_params;
		private bool m_enabled = true;
		
		public EventTransmitter( Params p )
		{
			m_params = p;
		}
		
		public override bool enabled
        {
            get { return m_enabled; }
            set { m_enabled = value; }
        }
		
		public override bool OnTouchBegin( int x, int y )
		{
			if ( m_params.onTouchBeginDelegate == null ) return false;
			return m_params.onTouchBeginDelegate( x, y );
		}
		
		public override bool OnTouchMove( int x, int y )
		{
			if ( m_params.onTouchMoveDelegate == null ) return false;
			return m_params.onTouchMoveDelegate( x, y );
		}
		
		public override bool OnTouchEnd( int x, int y )
		{
			if ( m_params.onTouchEndDelegate == null ) return false;
			return m_params.onTouchEndDelegate( x, y );
		}
		
		public override bool OnTouchAbort( int x, int y )
		{
			if ( m_params.onTouchAbortDelegate == null ) return false;
			return m_params.onTouchAbortDelegate( x, y );
		}
	}
}
