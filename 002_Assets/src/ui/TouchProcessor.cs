/*
 * Turns Unity's raw touches into ui.Touch records with a top-left origin, filtered through a
 * per-finger phase state machine. Each ProcessTouches call clears and refills the touch list, so
 * touches holds only the latest batch. The same file holds the static layout math the UI uses.
 * That math scales inspector coordinates against a 1024x768 reference and then anchors them to
 * screen or parent edges. UI.Init must run first, because until then every scale field is 0 and
 * each Calc method shrinks sizes and offsets to 0.
 */
using UnityEngine;
using System.Collections.Generic;
using dr;
using dr.render;
using dri;

namespace ui
{
	public class TouchProcessor
	{
		class TouchState
		{
			public Touch.Phase state;
		}

		/// <summary>
		/// One state slot per finger id, so only ids 0 to 7 are tracked; ProcessTouch rejects any
		/// other id with a warning.
		/// </summary>
		TouchState[] m_touchStates = new TouchState[8];

		public TouchProcessor()
		{
			for (int i=0;i<m_touchStates.Length;i++)
			{
				TouchState ts = new TouchState();

				ResetTouchState(ref ts);

				m_touchStates[i] = ts;
			}
		}

		/// <summary>
		/// The same list is reused on every call; the initial capacity of 64 only avoids regrowth.
		/// </summary>
		List<ui.Touch> m_touches = new List<ui.Touch>(64);

		public ui.Touch[] touches 
		{
			// Returns a fresh copy, so callers can keep the array after the next ProcessTouches
			// clears the list.
			get	{ return m_touches.ToArray(); }
		}

		public void ProcessTouches()
		{
			m_touches.Clear();

			foreach (UnityEngine.Touch t in UnityEngine.Input.touches) 
			{
				ProcessTouch(t.fingerId, t.phase, t.position, t.deltaTime);
			}
		}
		
		/// <summary>
		/// Each finger moves from None, End or Abort to Begin, then through any number of Moves,
		/// then to End or Abort. Moved, Ended and Canceled are emitted only from Begin or Move.
		/// From any other state they are logged and dropped with the state unchanged, so a stray
		/// end never produces a touch.
		/// </summary>
		void ProcessTouch(int fingerId, UnityEngine.TouchPhase phase, UnityEngine.Vector2 position, float deltaTime)
		{
			if (fingerId < 0 || fingerId >= m_touchStates.Length)
			{
				App.Warning("invalid finger id=" + fingerId);
				return;
			}

			// TouchState is a class, so changes made through ts land in the array slot.
			TouchState ts = m_touchStates[fingerId];
			
			switch (phase) 
			{
				case UnityEngine.TouchPhase.Began:
				{
					// A Began that arrives mid-gesture is only logged; the new gesture still
					// starts, which recovers a finger whose end was never seen.
					if (ts.state != Touch.Phase.End && ts.state != Touch.Phase.Abort && ts.state != Touch.Phase.None)
						App.Warning("invalid touch state=" + ts.state + " touch phase=" + phase);
					
					AddTouch (fingerId, position, deltaTime, Touch.Phase.Begin);

					ResetTouchState(ref ts);
					
					ts.state = Touch.Phase.Begin;

				}
				break;

				case UnityEngine.TouchPhase.Moved:
				{
					if (ts.state != Touch.Phase.Begin && ts.state != Touch.Phase.Move)
						App.Warning ("invalid toush state=" + ts.state + " touch phase=" + phase);
					else
					{
						AddTouch(fingerId, position, deltaTime, Touch.Phase.Move);

						ts.state = Touch.Phase.Move;
					}
					
				}
				break;

				// A stationary finger produces no ui.Touch and keeps its state, so a held finger
				// reports nothing until it moves or lifts.
				case UnityEngine.TouchPhase.Stationary:
				break;
				
				case UnityEngine.TouchPhase.Ended:
				{
					if (ts.state != Touch.Phase.Begin && ts.state != Touch.Phase.Move)
						App.Warning ("invalid toush state=" + ts.state + " touch phase=" + phase);
					else
					{
						AddTouch(fingerId, position, deltaTime, Touch.Phase.End);

						ts.state = Touch.Phase.End;
					}
					
				}
				break;
				
				case UnityEngine.TouchPhase.Canceled:
				{
					if (ts.state != Touch.Phase.Begin && ts.state != Touch.Phase.Move)
						App.Warning ("invalid toush state=" + ts.state + " touch phase=" + phase);
					else
					{
						AddTouch(fingerId, position, deltaTime, Touch.Phase.Abort);

						ts.state = Touch.Phase.Abort;
					}	
				}
				break;
			}	
		}

		void AddTouch(int id, UnityEngine.Vector2 pos, float deltaTime, Touch.Phase phase)
		{
			ui.Touch t;
			t = new ui.Touch ();
			t.id = id;
			t.x = (int)pos.x;
			// Unity measures touch y from the bottom; this flips it to top-down, e.g. on a
			// 1080-pixel-high screen pos.y 100 becomes 980. The int casts drop fractions.
			t.y = (int)(UnityEngine.Screen.height - pos.y);
			t.deltaTime = deltaTime;
			t.phase = phase;

			m_touches.Add(t);
		}

		void ResetTouchState(ref TouchState ts)
		{
			ts.state = Touch.Phase.None;
		}
	}

	[System.Serializable]
	public class InspectorRect
	{
		public Rect rect;
		
		public HAlign HAlign;
		public VAlign VAlign;
		public SizeScale _Scale;
		public int _Order;

		public InspectorRect() {}
		
		/// <summary>
		/// Builds the rect from a position plus an explicit size, copying the anchors, scale and
		/// order.
		/// </summary>
		public InspectorRect(InspectorPos pos, int width, int height)
		{
			rect = new Rect (pos._X, pos._Y, (float)width, (float)height);
			
			HAlign = pos._HAlign;
			VAlign = pos._VAlign;
			_Scale = pos._Scale;
			_Order = pos._Order;
		}
		
		public InspectorRect Clone()
		{
			// Rect is a struct, so the clone shares no state with the original.
			return new InspectorRect () 
			{ 
				rect = this.rect, 
				HAlign = this.HAlign, 
				VAlign = this.VAlign,
				_Scale = this._Scale,
				_Order = this._Order
			};
		}
	}

	[System.Serializable]
	public class InspectorPos
	{
		public int _X;
		public int _Y;
		public HAlign _HAlign;
		public VAlign _VAlign;
		public SizeScale _Scale;
		public int _Order;

		public InspectorPos() {}

		public InspectorPos Clone()
		{
			return new InspectorPos () { _X = this._X, _Y = this._Y, 
				_HAlign = this._HAlign, _VAlign = this._VAlign,
				_Scale = this._Scale,
				_Order = this._Order
			};
		}
	}

	[System.Serializable]
	public class InspectorPlatforms
	{
		public bool _Android = true;
		/// <summary>
		/// enabled reports only the Android flag, which defaults to true.
		/// </summary>
		public bool enabled { get { return _Android; } }

		public InspectorPlatforms() {}
	}

	/// <summary>
	/// Named event with an optional payload; firing it does nothing until SetEventHandler gives it
	/// a handler.
	/// </summary>
	public class Event
	{
		string m_name;
		object m_param;
		
		public Event(string name)
		{
			m_name = name;
			m_param = null;
		}
		
		public Event(string name, object param)
		{
			m_name = name;
			m_param = param;
		}
		
		public string name
		{
			get { return m_name; }
		}
		
		public object param
		{
			get { return m_param; }
		}
		
		public void Fire() 
		{ 
			if (m_eventHandler != null) 
				m_eventHandler(this); 
		}
		
		/// <summary>
		/// Sends a different event through this event's handler, so one handler can relay others.
		/// </summary>
		public void FireEvent(Event e)
		{
			if (m_eventHandler != null) 
				m_eventHandler(e);
		}

		Control.EventHandler m_eventHandler = null;
		
		internal void SetEventHandler(Control.EventHandler eh) { m_eventHandler = eh; }
	}

	public class UI
	{
		static int m_screenHeight;
		
		static int m_screenWidth = 0;
		
		static float m_horizontalScale;
		static float m_verticalScale;
		static float m_minScale;
		static float m_maxScale;
		
		static Rect m_screenRect;
		
		static ScreenStyle m_screenStyle;

		static bool m_smallScreen;

		public static int screenWidth { get { return m_screenWidth; }}
		public static int screenHeight { get { return m_screenHeight; } }
		public static Rect screenRect { get { return m_screenRect; } }
		public static bool smallScreen { get { return m_smallScreen; } }

		public static ScreenStyle screenStyle { get { return m_screenStyle; } }
		
		/// <summary>
		/// Reads the screen size and scales, then marks 16:9 and 3:2 aspects (within 0.1) as small
		/// screens; e.g. 1920x1080 has aspect 1.778 and gets IPhone5. Any other aspect leaves
		/// smallScreen and screenStyle as they were, which is false and the enum default on the
		/// first call.
		/// </summary>
		public static void Init()
		{
			CalculateParams();

			float aspect = (float)m_screenWidth / m_screenHeight;

			if (Mathf.Abs(aspect - (16f / 9)) < 0.1f)
			{
				m_smallScreen = true;
				m_screenStyle = ScreenStyle.IPhone5;
			}
			else if (Mathf.Abs(aspect - (3.0f / 2.0f)) < 0.1f)
			{
				m_smallScreen = true;
				m_screenStyle = ScreenStyle.IPhone;
			}
		}

		public static Rect CalcRect(InspectorRect r)
		{
			return CalcRect(r.rect, r.HAlign, r.VAlign, r._Scale);
		}

		public static Rect CalcRect(InspectorRect r, SizeScale scale)
		{
			return CalcRect(r.rect, r.HAlign, r.VAlign, scale);
		}

		/// <summary>
		/// Scales size and offset with GetScaleH and GetScaleV, rounding each, then anchors the
		/// rect. Offsets from a right or bottom edge are measured inward, and the suffix picks
		/// which side of the rect, or its centre, sits on the anchor. Left, Top and unlisted
		/// alignments keep the scaled offset as is. Example at 1920x1080 with Default scale 1.875:
		/// x 10 and width 100 with Right give width 188 and x 19, so the final x is 1920-19-188 =
		/// 1713.
		/// </summary>
		public static Rect CalcRect(Rect r, HAlign halign, VAlign valign, SizeScale scale = SizeScale.Default)
		{
			float scaleH = GetScaleH (scale);
			float scaleV = GetScaleV (scale);

			r.width = Mathf.Round(r.width * scaleH);
			r.height = Mathf.Round(r.height * scaleV);

			r.x = Mathf.Round(r.x * scaleH);
			r.y = Mathf.Round(r.y * scaleV);

			switch (halign)
			{
				case HAlign.Left_C:
					{
						r.x = r.x - Mathf.Round(r.width * 0.5f);
					}
					break;

				case HAlign.Left_R:
					{
						r.x = r.x - r.width;
					}
					break;

				case HAlign.Right:
					{
						r.x = m_screenWidth - r.x - r.width;
					}
					break;

				case HAlign.Right_L:
					{
						r.x = m_screenWidth - r.x;
					}
					break;

				case HAlign.Right_C:
					{
						r.x = m_screenWidth - r.x - Mathf.Round(r.width * 0.5f);
					}
					break;

				case HAlign.Center_C:
					{
						r.x += Mathf.Round((m_screenWidth - r.width) * 0.5f);
					}
					break;

				case HAlign.Center_L:
					{
						r.x += Mathf.Round(m_screenWidth * 0.5f);
					}
					break;

				case HAlign.Center_R:
					{
						r.x += Mathf.Round(m_screenWidth * 0.5f) - r.width;
					}
					break;
			}

			switch (valign)
			{
				case VAlign.Top_C:
					{
						r.y = r.y - Mathf.Round(r.height * 0.5f);
					}
					break;

				case VAlign.Top_B:
					{
						r.y = r.y - r.height;
					}
					break;

				case VAlign.Bottom:
					{
						r.y = m_screenHeight - r.y - r.height;
					}
					break;

				case VAlign.Bottom_T:
					{
						r.y = m_screenHeight - r.y;
					}
					break;

				case VAlign.Bottom_C:
				{
					r.y = m_screenHeight - r.y - Mathf.Round(r.height * 0.5f);
				}
				break;
				
				case VAlign.Center_C:
					{
						r.y += Mathf.Round((m_screenHeight - r.height) * 0.5f);
					}
					break;

				case VAlign.Center_T:
					{
						r.y += Mathf.Round(m_screenHeight * 0.5f);
					}
					break;

				case VAlign.Center_B:
					{
						r.y += Mathf.Round(m_screenHeight * 0.5f) - r.height;
					}
					break;
			}
			
			return r;
		}

		public static Rect CalcRelativeRect(InspectorPos p, int width, int height, Rect relative)
		{
			return CalcRelativeRect (new Rect (p._X, p._Y, width, height), p._HAlign, p._VAlign, p._Scale, relative);
		}
		
		public static Rect CalcRelativeRect(InspectorRect r, Rect relative)
		{
			return CalcRelativeRect (r.rect, r.HAlign, r.VAlign, r._Scale, relative);
		}

		/// <summary>
		/// Same scaling and anchoring as CalcRect, but inside relative rather than the screen. The
		/// result starts at relative's origin, and edges and centres come from relative's width and
		/// height. An unlisted alignment leaves that axis at relative's origin without adding the
		/// offset.
		/// </summary>
		public static Rect CalcRelativeRect(Rect r, HAlign halign, VAlign valign, SizeScale scale, Rect relative)
		{
            float scaleH = GetScaleH (scale);
            float scaleV = GetScaleV (scale);

			r.width = Mathf.Round(r.width * scaleH);
			r.height = Mathf.Round(r.height * scaleV);

			r.x = Mathf.Round(r.x * scaleH);
			r.y = Mathf.Round(r.y * scaleV);

			Rect rr = new Rect (relative.x, relative.y, r.width, r.height);
			
			switch (halign)
			{
				case HAlign.Left:
					{
						rr.x += r.x;
					}
					break;
					
				case HAlign.Left_R:
					{
						rr.x += r.x - r.width;
					}
					break;
					
				case HAlign.Left_C:
					{
						rr.x += r.x - Mathf.Round(r.width * 0.5f);
					}
					break;
					
				case HAlign.Right:
					{
						rr.x += relative.width - r.x - r.width;
					}
					break;
					
				case HAlign.Right_L:
					{
						rr.x += relative.width - r.x;
					}
					break;
					
				case HAlign.Right_C:
					{
						rr.x += relative.width - r.x - Mathf.Round(r.width * 0.5f);
					}
					break;
					
				case HAlign.Center_C:
					{
						rr.x += Mathf.Round((relative.width - r.width) * 0.5f) + r.x;
					}
					break;
					
				case HAlign.Center_L:
					{
						rr.x += Mathf.Round(relative.width * 0.5f) + r.x;
					}
					break;
					
				case HAlign.Center_R:
					{
						rr.x += Mathf.Round(relative.width * 0.5f) + r.x - r.width;
					}
					break;
			}
			
			switch (valign)
			{
				case VAlign.Top:
					{
						rr.y += r.y;
					}
					break;
					
				case VAlign.Top_B:
					{
						rr.y += r.y - r.height;
					}
					break;
					
				case VAlign.Top_C:
					{
						rr.y += r.y - Mathf.Round(r.height * 0.5f);
					}
					break;
					
				case VAlign.Bottom:
					{
						rr.y += relative.height - r.y - r.height;
					}
					break;
					
				case VAlign.Bottom_T:
					{
						rr.y += relative.height - r.y;
					}
					break;
					
				case VAlign.Bottom_C:
				{
					rr.y += relative.height - r.y - Mathf.Round(r.height * 0.5f);
				}
				break;
				
				case VAlign.Center_C:
					{
						rr.y += Mathf.Round((relative.height - r.height) * 0.5f) + r.y;
					}
					break;
					
				case VAlign.Center_T:
					{
						rr.y += Mathf.Round(relative.height * 0.5f) + r.y;
					}
					break;
					
				case VAlign.Center_B:
					{
						rr.y += Mathf.Round(relative.height * 0.5f) + r.y - r.height;
					}
					break;
			}		
			
			return rr;
		}

		public static Vector2 CalcPos(InspectorPos p)
		{
			return CalcPos (new Vector2 (p._X, p._Y), p._HAlign, p._VAlign, p._Scale);
		}
		
		/// <summary>
		/// Points have no size, so every Right variant mirrors x from the right edge and every
		/// Center variant adds half the screen, whatever the suffix. Left, Top and unlisted values
		/// keep the scaled coordinate.
		/// </summary>
		public static Vector2 CalcPos(Vector2 p, HAlign halign, VAlign valign, SizeScale scale)
		{
			float scaleH = GetScaleH (scale);
			float scaleV = GetScaleV (scale);
			
			p.x = Mathf.Round(p.x * scaleH);
			p.y = Mathf.Round(p.y * scaleV);
			
			switch (halign)
			{
			case HAlign.Right:
				{
					p.x = m_screenWidth - p.x;
				}
				break;
				
			case HAlign.Right_L:
				{
					p.x = m_screenWidth - p.x;
				}
				break;
				
			case HAlign.Right_C:
				{
					p.x = m_screenWidth - p.x;
				}
				break;
				
			case HAlign.Center_C:
				{
					p.x += Mathf.Round(m_screenWidth * 0.5f);
				}
				break;
				
			case HAlign.Center_L:
				{
					p.x += Mathf.Round(m_screenWidth * 0.5f);
				}
				break;
				
			case HAlign.Center_R:
				{
					p.x += Mathf.Round(m_screenWidth * 0.5f);
				}
				break;
			}
			
			switch (valign)
			{
			case VAlign.Bottom:
				{
					p.y = m_screenHeight - p.y;
				}
				break;
				
			case VAlign.Bottom_T:
				{
					p.y = m_screenHeight - p.y;
				}
				break;
				
			case VAlign.Bottom_C:
				{
					p.y = m_screenHeight - p.y;
				}
				break;
				
			case VAlign.Center_C:
				{
					p.y += Mathf.Round(m_screenHeight * 0.5f);
				}
				break;
				
			case VAlign.Center_T:
				{
					p.y += Mathf.Round(m_screenHeight * 0.5f);
				}
				break;
				
			case VAlign.Center_B:
				{
					p.y += Mathf.Round(m_screenHeight * 0.5f);
				}
				break;
			}
			
			return p;	
		}

		/// <summary>
		/// Default behaves like Max, and any unlisted mode returns 1, meaning no scaling.
		/// </summary>
		public static float GetScaleH(SizeScale scale)
		{
			switch (scale)
			{
			case SizeScale.Proportional:
				return m_horizontalScale;
			
			case SizeScale.Min:
				return m_minScale;
			
			case SizeScale.Max:
				return m_maxScale;
			
			case SizeScale.Default:
				return m_maxScale;

			default:
				return 1;
			}
		}
		
		public static float GetScaleV(SizeScale scale)
		{
			switch (scale)
			{
			case SizeScale.Proportional:
				return m_verticalScale;
				
			case SizeScale.Min:
				return m_minScale;
				
			case SizeScale.Max:
				return m_maxScale;
				
			case SizeScale.Default:
				return m_maxScale;
				
			default:
				return 1;
			}
		}

		/// <summary>
		/// On small screens this widens the touch area by half the rect's shorter side, split
		/// across both sides; otherwise the rect comes back unchanged. E.g. for 40x60, s=40, so
		/// each side grows by round((60-40)*0.5)=10, giving 60x80 shifted 10 up and left.
		/// </summary>
		public static Rect CalcTouchRect(Rect r)
		{
			float scale = (m_smallScreen ? 1.5f : 1.0f);

            float s = Mathf.Min (r.width, r.height);

			s = Mathf.Round ((s * scale - s) * 0.5f);

			r.x -= s;
			r.y -= s;
			r.width += s * 2;
			r.height += s * 2;

			return r;
		}

		/// <summary>
		/// Converts a pixel rect on the texture into 0..1 UV units, e.g. on a 256-wide texture x 64
		/// and width 128 become 0.25 and 0.5. A missing texture yields an empty rect.
		/// </summary>
		public static Rect CalcUVRect2(Rect uv, Texture texture)
		{
			if (!texture)
			{
				return new Rect (0, 0, 0, 0);
			}
			
			float w = 1.0f / texture.width;
			float h = 1.0f / texture.height;
			
			return new Rect (uv.x * w, uv.y * h, uv.width*w, uv.height*h);			
		}
		
		/// <summary>
		/// Same conversion as CalcUVRect2, using the resource's width and height.
		/// </summary>
		public static Rect CalcUVRect(Rect uv, dr.render.ResourceTexture texture)
		{
			if (!texture)
			{
				return new Rect(0, 0, 0, 0);
			}

            float w = 1.0f / texture.width;
            float h = 1.0f / texture.height;
			
			return new Rect(uv.x * w, uv.y * h, uv.width*w, uv.height*h);
		}

		/// <summary>
		/// A zero width or height means "take it from the UV rect", so an unset size falls back to
		/// the UV rect's pixel size.
		/// </summary>
		public static void SizeFromUV(ref Rect rect, Rect uv)
		{
			if (rect.width == 0)
				rect.width = uv.width;
			
			if (rect.height == 0)
				rect.height = uv.height;
		}

		/// <summary>
		/// Scales about the centre: 100x50 at the origin with scale (2,1) spans x -50 to 150 and y
		/// 0 to 50.
		/// </summary>
		public static Rect ScaleRect(Rect r, Vector2 scale)
		{
			Vector2 c = r.center;
			Vector2 size = Vector2.Scale (r.size * 0.5f, scale);

			return Rect.MinMaxRect (c.x - size.x, c.y - size.y, c.x + size.x, c.y + size.y);
		}

		public static void PlaySound(AudioClip clip)
		{
			// Unity's object bool check skips a null or destroyed clip.
			if (clip)
			{
				Sound.PlaySound(clip);
			}
		}

		static void CalculateParams()
		{
			m_screenWidth  = UnityEngine.Screen.width;
			m_screenHeight = UnityEngine.Screen.height;

			// Scales are relative to a 1024x768 reference; at 1920x1080 horizontal is 1.875 and
			// vertical 1.40625, so min is 1.40625 and max 1.875.
			m_horizontalScale = UnityEngine.Screen.width / (float)1024;
			m_verticalScale = UnityEngine.Screen.height / (float)768;

			m_minScale = Mathf.Min(UnityEngine.Screen.width / (float)1024, UnityEngine.Screen.height / (float)768);
			m_maxScale = Mathf.Max(UnityEngine.Screen.width / (float)1024, UnityEngine.Screen.height / (float)768);
			
			m_screenRect = new Rect(0, 0, UnityEngine.Screen.width, UnityEngine.Screen.height);
		}
	}
}
