/*
 * Base for windows: a Screen whose controls are placed relative to a window rect computed from the
 * inspector's _WindowRect. InitWindow has to run before any Create helper, because each helper
 * hands m_windowRect to the layer's factory. Helpers return null, and batch helpers simply skip,
 * when the layer or params are missing, instead of throwing. CloseWindow does nothing here, and
 * the close button fires "closeThisWindow" carrying the window itself.
 */
using UnityEngine;
using System;
using dr;

namespace ui
{
    public class Window : Screen
    {
        [System.Serializable]
        public class InspectorParams
        {
            /// <summary>
            /// Created in the constructor, so a new instance never has a null rect.
            /// </summary>
            public InspectorRect _Rect;

            public InspectorParams()
            {
                _Rect = new InspectorRect();
            }
        }

        public Window.InspectorParams _WindowRect;

        /// <summary>
        /// A zeroed Rect until InitWindow computes it.
        /// </summary>
        protected Rect m_windowRect;

        public Window()
        {
        }

        public virtual void CloseWindow()
        {
        }

        protected void InitWindow(CreateLayer createLayer, DestroyLayer destroyLayer)
        {
            // The base Screen gets no third argument here.
            base.Init(createLayer, destroyLayer, null);
            m_windowRect = UI.CalcRect(_WindowRect._Rect);
        }

        protected ui.Image CreateImage(ui.Image.InspectorParams2 param, ui.Layer layer)
        {
            if (layer == null || param == null)
            {
                return null;
            }

            return layer.CreateImage(param, m_windowRect);
        }

        /// <summary>
        /// Builds image params on the fly from a style and a position instead of an inspector
        /// entry.
        /// </summary>
        protected ui.Image CreateImage(dr.ui.Style_Image style, ui.InspectorPos pos, ui.Layer layer)
        {
            if (!style || pos == null || layer == null)
            {
                return null;
            }

            Image.InspectorParams2 p = new Image.InspectorParams2();
            p._Image = style;
            p._Position = pos;
            return layer.CreateImage(p, m_windowRect);
        }

        protected ui.Number CreateNumber(ui.Number.InspectorParams param, ui.Layer layer)
        {
            if (layer == null || param == null)
            {
                return null;
            }

            return layer.CreateNumber(param, m_windowRect);
        }

        /// <summary>
        /// The value is set only when the control was actually created.
        /// </summary>
        public MoneyControl CreateMoney(int value, MoneyControl.InspectorParams param, ui.Layer layer)
        {
            if (param == null || layer == null)
            {
                return null;
            }

            MoneyControl mc = layer.CreateMoney(param, m_windowRect);
            if (mc != null)
            {
                mc.Value = value;
            }

            return mc;
        }

        /// <summary>
        /// Builds money params from the pieces; insufficient marks a price the player cannot pay.
        /// </summary>
        public MoneyControl CreateMoney(int value, bool insufficient, 
            MoneyControl.InspectorParams.Type type, GlobalParams.MoneyStyles.Style style,
            ui.InspectorPos pos, ui.Layer layer)
        {
            if (pos == null || layer == null)
            {
                return null;
            }

            MoneyControl.InspectorParams p = new MoneyControl.InspectorParams();
            p._Pos = pos;
            p._Type = type;
            p._Insufficient = insufficient;
            p._Style = style;

            MoneyControl mc = layer.CreateMoney(p, m_windowRect);
            if (mc != null)
            {
                mc.Value = value;
            }

            return mc;
        }

        protected TimeControl CreateTimer(TimeControl.InspectorParams p, ui.Layer layer)
        {
            if (p == null || layer == null)
            {
                return null;
            }

            return layer.CreateTimer(p, m_windowRect);
        }

        protected ui.TextButton CreateButton(ui.TextButton.InspectorParams2 param, Event e, Layer layer)
        {
            if (layer == null || param == null)
            {
                return null;
            }

            return layer.CreateButton(param, m_windowRect, e);
        }

        protected ui.StaticText CreateText(ui.StaticText.InspectorParams p, ui.Layer layer)
        {
            if (p == null || layer == null)
            {
                return null;
            }

            return layer.CreateText(p, m_windowRect);
        }

        /// <summary>
        /// Only the position and font are copied from the template, with the given text, so the
        /// template itself is not modified.
        /// </summary>
        protected ui.StaticText CreateText(string text, ui.StaticText.InspectorParams pp, ui.Layer layer)
        {
            if (pp == null || layer == null)
            {
                return null;
            }

            StaticText.InspectorParams p = new StaticText.InspectorParams();
            p._Text = text;
            p._Pos = pp._Pos;
            p._Font = pp._Font;
            return layer.CreateText(p, m_windowRect);
        }

        /// <summary>
        /// Uses the default font style.
        /// </summary>
        protected ui.StaticText CreateText(string text, ui.InspectorPos pos, ui.Layer layer)
        {
            if (pos == null || layer == null)
            {
                return null;
            }

            StaticText.InspectorParams p = new StaticText.InspectorParams();
            p._Text = text;
            p._Pos = pos;
            p._Font = dr.ui.Fonts.FontStyle.Default;
            return layer.CreateText(p, m_windowRect);
        }

        protected ui.Progress CreateProgress(ui.Progress.InspectorParams param, ui.Layer layer)
        {
            if (layer == null || param == null)
            {
                return null;
            }

            return layer.CreateProgress(param, m_windowRect);
        }

        /// <summary>
        /// Each entry goes through CreateText, which skips null entries.
        /// </summary>
        protected void CreateTexts(ui.StaticText.InspectorParams[] texts, ui.Layer layer)
        {
            if (texts == null || layer == null)
            {
                return;
            }

            foreach (ui.StaticText.InspectorParams p in texts)
            {
                CreateText(p, layer);
            }
        }

        protected void CreateImageGroups(UI_ImageGroup[] groups, ui.Layer layer)
        {
            if (groups == null || layer == null)
            {
                return;
            }

            foreach (UI_ImageGroup g in groups)
            {
                CreateImageGroup(g, layer);
            }
        }

        protected void CreateImageGroup(UI_ImageGroup group, ui.Layer layer)
        {
            if (!group || layer == null)
            {
                return;
            }

            // Each image goes through CreateImage, which skips null entries.
            foreach (Image.InspectorParams2 param in group._Images)
            {
                CreateImage(param, layer);
            }
        }

        protected void CreateImages(ui.Image.InspectorParams2[] images, ui.Layer layer)
        {
            if (images == null || layer == null)
            {
                return;
            }

            foreach (Image.InspectorParams2 p in images)
            {
                CreateImage(p, layer);
            }
        }

        /// <summary>
        /// The close event carries this window as its parameter, so the handler can tell which
        /// window asked to close.
        /// </summary>
        protected ui.TextButton CreateCloseButton(ui.TextButton.InspectorParams2 param, ui.Layer layer)
        {
            if (layer == null || param == null)
            {
                return null;
            }

            return layer.CreateButton(param, m_windowRect, 
                new ui.Event("closeThisWindow", this));
        }
    }
}
