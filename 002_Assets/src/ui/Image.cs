/*
 * Puts one textured quad of a Renderer2D on the screen. Each constructor works out a screen rect
 * (from an inspector rect, from a style and a position against a parent rect, or from a raw
 * texture), asks the renderer for a quad, and sets the quad's rect, UV and visibility. Missing
 * input, or a null quad from the renderer, leaves m_quad null, and every later setter checks for
 * that. The static CreateQuad is shared with other controls that draw a style without an Image
 * around it.
 */
using System;
using UnityEngine;
using dr.render;

namespace ui
{
	//------------------------------------------------------------------------------------------
	// a textured quad: a picture, a background, an icon
	//------------------------------------------------------------------------------------------
	public class Image : ControlBase
	{
		/// <summary>
		/// Settings for the first constructor. The constructor clones rect before sizing it, so the
		/// object set in the inspector is not changed.
		/// </summary>
		[Serializable]
		public class InspectorParams
		{
			public InspectorRect rect;
			public dr.render.ResourceTexture texture;
			public Rect uv;
			public int _Order;

			public InspectorParams()
			{
				rect = new InspectorRect();
			}
		}

		[Serializable]
		public class InspectorParams2
		{
			public dr.ui.Style_Image _Image;
			public InspectorPos _Position;

			public InspectorParams2()
			{
				_Position = new InspectorPos();
			}

			/// <summary>
			/// Builds the params from code, as Image_Animated does for each frame. The position
			/// object is stored by reference, so all frames built from one InspectorPos share it.
			/// </summary>
			public static InspectorParams2 Create(dr.ui.Style_Image image, InspectorPos position)
			{
				InspectorParams2 p = new InspectorParams2();
				p._Image = image;
				p._Position = position;
				return p;
			}
		}

		/// <summary>
		/// Stays null when construction stopped early. visible, SetRect and SetUV then change
		/// nothing but m_rect.
		/// </summary>
		private Renderer2D.Quad m_quad;
		private Rect m_rect;

		//------------------------------------------------------------------------------------------
		public Image(InspectorParams param, Renderer2D renderer)
		{
			if (renderer == null || param == null || param.texture == null) return;

			// SizeFromUV takes the rect by ref, so it works on a clone and leaves param.rect as
			// the inspector holds it.
			InspectorRect r = param.rect.Clone();
			UI.SizeFromUV(ref r.rect, param.uv);

			m_rect = UI.CalcRect(r);

			m_quad = renderer.CreateQuad(param.texture, param._Order);
			if (m_quad == null) return;

			m_quad.rect = m_rect;
			m_quad.uv = UI.CalcUVRect(param.uv, param.texture);
			m_quad.visible = true;
		}

		//------------------------------------------------------------------------------------------
		public Image(InspectorParams2 param, Rect relative, Renderer2D renderer)
		{
			if (renderer == null || param == null || param._Position == null) return;

			dr.ui.Style_Image style = param._Image;
			if (!style) return;

			// The style's own width and height, as SizeFromUV leaves them, are the size that gets
			// placed against the relative rect.
			Rect size = new Rect(0, 0, style._Width, style._Height);
			UI.SizeFromUV(ref size, style._UV);

			m_rect = UI.CalcRelativeRect(param._Position, (int)size.width, (int)size.height, relative);

			m_quad = CreateQuad(style, m_rect, param._Position._Order, renderer);
			if (m_quad == null) return;

			m_quad.visible = true;
		}

		//------------------------------------------------------------------------------------------
		// a quad of a style's texture and UV over a rect (the controls draw their styles with it)
		internal static Renderer2D.Quad CreateQuad(dr.ui.Style_Image style, Rect rect, int order, Renderer2D renderer)
		{
			// A missing style gives no quad. CreateQuad does not make the quad visible; each
			// caller does that itself.
			if (!style) return null;

			Renderer2D.Quad q = renderer.CreateQuad(style._Texture, order);
			if (q == null) return null;

			q.rect = rect;
			q.uv = UI.CalcUVRect(style._UV, style._Texture);

			return q;
		}

		//------------------------------------------------------------------------------------------
		public Image(Texture texture, InspectorRect pos, Rect uv, Rect relative, Renderer2D renderer)
		{
			if (renderer == null || pos == null || !texture) return;

			InspectorRect r = pos.Clone();
			UI.SizeFromUV(ref r.rect, uv);

			m_rect = UI.CalcRelativeRect(r, relative);

			m_quad = renderer.CreateQuad(texture, pos._Order);
			if (m_quad == null) return;

			m_quad.rect = m_rect;
			m_quad.uv = UI.CalcUVRect2(uv, texture);
			m_quad.visible = true;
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
				if (m_quad != null) m_quad.visible = value;
			}
		}

		//------------------------------------------------------------------------------------------
		public void SetRect(Rect r)
		{
			// The new rect is kept even without a quad, so rect returns it either way.
			m_rect = r;
			if (m_quad != null) m_quad.rect = m_rect;
		}

		//------------------------------------------------------------------------------------------
		// uv in texture space (0..1), as UI.CalcUVRect gives it
		//------------------------------------------------------------------------------------------
		public void SetUV(Rect uv)
		{
			if (m_quad != null) m_quad.uv = uv;
		}
	}
}
