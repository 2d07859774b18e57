/*
 * Groups a 2D renderer with the UI controls drawn on it and routes touch input to those controls.
 * Each Create method builds a control on the layer's renderer and files it either in the control
 * list that receives touches or in the base list that is display-only. Touch calls arrive in
 * screen coordinates, and TransformXY maps them (scale first, then subtract the layer offset)
 * before they reach the optional LayerScroller or any control. OnTouchBegin picks at most one
 * focused control, which alone then receives move, end and abort calls until it rejects a touch,
 * the cursor leaves the scroller, or the touch ends or aborts. Events from controls and from the
 * layer go to the handler passed to the constructor.
 */
using UnityEngine;
using System.Collections.Generic;

namespace ui
{
    public class Layer
    {
        private string m_name = string.Empty;
        private int m_order = 0;
        private bool m_visible = true;
        private bool m_enabled = true;
        /// <summary>
        /// This handler is given to every interactive control and used by FireEvent and AddEvent,
        /// which drop events while it is null.
        /// </summary>
        private Control.EventHandler m_eventHandler = null;
        private Renderer2D.RenderLayer m_renderLayer;
        private Renderer2D m_renderer = null;
        private bool m_opaque = false;

        /// <summary>
        /// Interactive controls are kept in creation order, and OnTouchBegin tries them in that
        /// order, so of two overlapping controls the one created first takes the touch.
        /// </summary>
        private List<Control> m_controls = new List<Control>();
        /// <summary>
        /// Display-only controls, which this layer never sends touch calls to.
        /// </summary>
        private List<ControlBase> m_baseControls = new List<ControlBase>();
        /// <summary>
        /// The control that accepted the current touch; move, end and abort calls go only to it.
        /// </summary>
        private Control m_focusedControl = null;
        /// <summary>
        /// The offset last set by SetXY without onlyRender, which TransformXY subtracts from touch
        /// coordinates after scaling.
        /// </summary>
        private int m_x = 0;
        private int m_y = 0;
        private float m_deltaTime = 0.0f;
        /// <summary>
        /// Holds the reciprocal of the scale given to SetScale, so touch coordinates are multiplied
        /// by it and render offsets divided by it.
        /// </summary>
        float m_scale = 1.0f;
        private LayerScroller m_scroller = null;

        /// <summary>
        /// Bound to one touch method of the focused control, so ProcessTouch can apply the shared
        /// mapping and focus-loss handling to move, end and abort alike.
        /// </summary>
        private delegate bool TouchHandle(int x, int y);
        //==========================================================================================
        public Layer(string name, Renderer2D.RenderLayer renderLayer, Control.EventHandler eventHandler)
        {
            m_name = name;
            m_renderLayer = renderLayer;
            m_eventHandler = eventHandler;

            // The renderer is created in both constructors, which is why Destroy and ManualUpdate
            // use it without a null check.
            m_renderer = new Renderer2D(name, renderLayer);
        }
        //==========================================================================================
        public Layer(string name, Renderer2D.RenderLayer renderLayer, string shader, Control.EventHandler eventHandler)
        {
            m_name = name;
            m_renderLayer = renderLayer;
            m_eventHandler = eventHandler;

            m_renderer = new Renderer2D(name, renderLayer, shader);
        }
        //==========================================================================================
        public string name
        {
            get { return m_name; }
        }
        //==========================================================================================
        public int order
        {
            get { return m_order; }
        }
        //==========================================================================================
        public Renderer2D.RenderLayer renderLayer
        {
            get { return m_renderLayer; }
        }
        //==========================================================================================
        public ControlBase[] baseControls
        {
            // ToArray returns a new array, so callers cannot change the layer's lists through
            // these properties.
            get { return m_baseControls.ToArray(); }
        }
        //==========================================================================================
        public Control[] controls
        {
            get { return m_controls.ToArray(); }
        }
        //==========================================================================================
        public LayerScroller scroller
        {
            get { return m_scroller; }
        }
        //==========================================================================================
        public bool opaque
        {
            get { return m_opaque; }
            set { m_opaque = value; }
        }
        //==========================================================================================
        public bool visible
        {
            get { return m_visible; }
            set
            {
                // An unchanged value skips the renderer call.
                if (m_visible == value)
                    return;

                m_visible = value;
                if (m_renderer != null)
                    m_renderer.SetVisible(m_visible);
            }
        }
        //==========================================================================================
        public bool enabled
        {
            get { return m_enabled; }
            set
            {
                if (m_enabled == value)
                    return;

                if (!m_enabled && m_focusedControl != null)
                {
                    m_focusedControl.OnFocusLost();
                    m_focusedControl = null;
                }
                m_enabled = value;
            }
        }
        //==========================================================================================
        public float currentTouchDeltaTime
        {
            // The delta time passed with the latest touch call that reached the layer while it was
            // enabled.
            get { return m_deltaTime; }
        }
        //==========================================================================================
        public void Destroy()
        {
            // Clearing both lists means later touches can reach only the scroller; the renderer is
            // destroyed afterwards.
            m_controls.Clear();
            m_baseControls.Clear();
            m_renderer.Destroy();
        }
        //==========================================================================================
        public void SetShader(string shader)
        {
            if (m_renderer != null)
                m_renderer.SetShader(shader);
        }
        //==========================================================================================
        public void SetOrder(int order)
        {
            m_order = order;
            if (m_renderer != null)
                m_renderer.SetOrder(order);

            // Raises an "@lm_sort" event through the layer's handler once the new order has
            // reached the renderer.
            FireEvent(new Event("@lm_sort"));
        }
        //==========================================================================================
        public void SetMaterialProperty(string propertyName, Vector4 value)
        {
            if(m_renderer != null)
                m_renderer.SetMaterialProperty(propertyName, value);
        }
        //==========================================================================================
        public void SetScroller(Rect scrollableRect, Rect visibleRect, float freeScrollDuration)
        {
            // Replaces any earlier scroller, and from then on every touch phase is also offered to
            // it in layer-local coordinates.
            m_scroller = new LayerScroller();
            m_scroller.Init(scrollableRect, visibleRect, freeScrollDuration, this, true);
        }
        //==========================================================================================
        public void SetXY(int x, int y, bool onlyRender)
        {
            // The renderer offset is divided by m_scale: after SetScale(2), which stores 0.5,
            // SetXY(100, 40) moves the renderer to (200, 80) while m_x and m_y become 100 and 40.
            if (m_renderer != null)
                m_renderer.SetXY(Mathf.RoundToInt(x / m_scale), Mathf.RoundToInt(y / m_scale));

            // With onlyRender the image moves but touch mapping keeps the old offset.
            if (!onlyRender)
            {
                m_x = x;
                m_y = y;
            }
        }
        //==========================================================================================
        public void SetAlpha(float alpha)
        {
            if (m_renderer != null)
                m_renderer.SetAlpha(alpha);
        }
        //==========================================================================================
        public void SetScale(float scale)
        {
            // A scale of zero is treated as 1 to avoid dividing by zero, and SetScale(4) stores
            // 0.25 while the renderer receives 4.
            m_scale = scale == 0.0f ? 1.0f : 1.0f/scale;

            if (m_renderer != null)
                m_renderer.SetScale(scale);
        }
        //==========================================================================================
        public StaticText CreateText(StaticText.InspectorParams param)
        {
            return CreateText(param, UI.screenRect);
        }
        //==========================================================================================
        public StaticText CreateText(StaticText.InspectorParams param, Rect relative)
        {
            StaticText t = new StaticText(param, relative, m_renderer);
            m_controls.Add(t);
            return t;
        }
        //==========================================================================================
        public TextButton CreateButton(TextButton.InspectorParams2 param, Event e)
        {
            return CreateButton(param, UI.screenRect, e);
        }
        //==========================================================================================
        public TextButton CreateButton(TextButton.InspectorParams2 param, Rect relative, Event e)
        {
            // An unset _Sound is replaced by the global button sound; tabs and checkboxes get the
            // same default, but game buttons, turn buttons and sliders do not.
            if (!param._Sound)
                param._Sound = dri.App.globalParams._GUI._ButtonSound;

            TextButton b = new TextButton(param, relative, m_renderer, m_eventHandler, e);
            m_controls.Add(b);
            return b;
        }
        //==========================================================================================
        public GameButton CreateButton(GameButton.InspectorParams param, Event e)
        {
            GameButton b = new GameButton(param, m_renderer, m_eventHandler, e);
            m_controls.Add(b);
            return b;
        }
        //==========================================================================================
        public TurnButton CreateButton(TurnButton.InspectorParams param, Event e)
        {
            TurnButton b = new TurnButton(param, m_renderer, m_eventHandler, e);
            m_controls.Add(b);
            return b;
        }
        //==========================================================================================
        public Image CreateImage(Image.InspectorParams param)
        {
            // Images, numbers, timers and money displays go to the base list, so they never
            // receive touch calls.
            Image i = new Image(param, m_renderer);
            m_baseControls.Add(i);
            return i;
        }
        //==========================================================================================
        public Image CreateImage(Image.InspectorParams2 param)
        {
            return CreateImage(param, UI.screenRect);
        }
        //==========================================================================================
        public Image CreateImage(Image.InspectorParams2 param, Rect relative)
        {
            Image i = new Image(param, relative, m_renderer);
            m_baseControls.Add(i);
            return i;
        }
        //==========================================================================================
        public Image CreateImage(UnityEngine.Texture texture, InspectorRect pos, Rect uv, Rect relative)
        {
            Image i = new Image(texture, pos, uv, relative, m_renderer);
            m_baseControls.Add(i);
            return i;
        }
        //==========================================================================================
        public Image_Animated CreateAnimatedImage(Image_Animated.InspectorParams param, Rect relative)
        {
            Image_Animated i = new Image_Animated(param, relative, m_renderer);
            m_baseControls.Add(i);
            return i;
        }
        //==========================================================================================
        public Number CreateNumber(Number.InspectorParams param)
        {
            return CreateNumber(param, UI.screenRect);
        }
        //==========================================================================================
        public Number CreateNumber(Number.InspectorParams param, Rect relative)
        {
            Number n = new Number(param, relative, m_renderer);
            m_baseControls.Add(n);
            return n;
        }
        //==========================================================================================
        public TimeControl CreateTimer(TimeControl.InspectorParams param)
        {
            return CreateTimer(param, UI.screenRect);
        }
        //==========================================================================================
        public TimeControl CreateTimer(TimeControl.InspectorParams param, Rect relative)
        {
            TimeControl t = new TimeControl(param, relative, m_renderer);
            m_baseControls.Add(t);
            return t;
        }
        //==========================================================================================
        public MoneyControl CreateMoney(MoneyControl.InspectorParams param)
        {
            return CreateMoney(param, UI.screenRect);
        }
        //==========================================================================================
        public MoneyControl CreateMoney(MoneyControl.InspectorParams param, Rect relative)
        {
            MoneyControl m = new MoneyControl(param, relative, m_renderer);
            m_baseControls.Add(m);
            return m;
        }
        //==========================================================================================
        public Tab CreateTab(Tab.InspectorParams param, Event e)
        {
            if (!param._Sound)
                param._Sound = dri.App.globalParams._GUI._ButtonSound;

            Tab t = new Tab(param, UI.screenRect, m_renderer, m_eventHandler, e);
            m_controls.Add(t);
            return t;
        }
        //==========================================================================================
        public Progress CreateProgress(Progress.InspectorParams param)
        {
            return CreateProgress(param, UI.screenRect);
        }
        //==========================================================================================
        public Progress CreateProgress(Progress.InspectorParams param, Rect relative)
        {
            // Progress bars are filed with the interactive controls, so they take part in touch
            // dispatch.
            Progress p = new Progress(param, relative, m_renderer);
            m_controls.Add(p);
            return p;
        }
        //==========================================================================================
        public Slider CreateSlider(Slider.InspectorParams param, Event e)
        {
            return CreateSlider(param, UI.screenRect, e);
        }
        //==========================================================================================
        public Slider CreateSlider(Slider.InspectorParams param, Rect relative, Event e)
        {
            Slider s = new Slider(param, relative, m_renderer, m_eventHandler, e);
            m_controls.Add(s);
            return s;
        }
        //==========================================================================================
        public CheckBox CreateCheckBox(CheckBox.InspectorParams param, Event e)
        {
            return CreateCheckBox(param, UI.screenRect, e);
        }
        //==========================================================================================
        public CheckBox CreateCheckBox(CheckBox.InspectorParams param, Rect relative, Event e)
        {
            if (!param._Sound)
                param._Sound = dri.App.globalParams._GUI._ButtonSound;

            CheckBox c = new CheckBox(param, relative, m_renderer, m_eventHandler, e);
            m_controls.Add(c);
            return c;
        }
        //==========================================================================================
        public MapLevel CreateMapLevel(MapLevel.InspectorParams param, Event e)
        {
            MapLevel m = new MapLevel(param, m_renderer, m_eventHandler, e);
            m_controls.Add(m);
            return m;
        }
        //==========================================================================================
        public EventTransmitter CreateEventTransmitter(EventTransmitter.Params p)
        {
            // Event transmitters are built without the renderer but are still stored with the
            // interactive controls.
            EventTransmitter t = new EventTransmitter(p);
            m_controls.Add(t);
            return t;
        }
        //==========================================================================================
        public void AddEvent(Event e)
        {
            // Both AddEvent and FireEvent pass a non-null event straight to the handler, and do
            // nothing when either the event or the handler is null.
            if (e == null || m_eventHandler == null)
                return;

            m_eventHandler(e);
        }
        //==========================================================================================
        public void FireEvent(Event e)
        {
            if (e == null || m_eventHandler == null)
                return;

            m_eventHandler(e);
        }
        //==========================================================================================
        public void ManualUpdate()
        {
            if (m_scroller != null)
                m_scroller.ManualUpdate();

            m_renderer.ManualUpdate();
        }
        //==========================================================================================
        public bool OnTouchBegin(int x, int y, float deltaTime)
        {
            // A disabled layer reports every touch as unhandled and leaves focus and delta time as
            // they were.
            if (!m_enabled)
                return false;

            m_deltaTime = deltaTime;

            // From here on, x and y are in layer space, and the scroller and all controls receive
            // the same mapped point.
            TransformXY(ref x, ref y);

            bool processed = false;
            // The scroller sees every touch begin first, but its answer is returned only when no
            // control takes the touch.
            if (m_scroller != null)
                processed = m_scroller.OnTouchBegin(x, y); 
            
            Control focused = m_focusedControl;
            // The control that already has focus gets the first chance; if it is disabled or
            // rejects the touch, it loses focus before the others are tried.
            if (focused != null)
            {
                if (focused.enabled && focused.OnTouchBegin(x, y))
                    return true;

                focused.OnFocusLost();
                m_focusedControl = null;
            }

            foreach (Control control in m_controls)
            {
                // The previously focused control was already asked above, so it is skipped here.
                if(control == focused || !control.enabled)
                    continue;

                // Each candidate gets OnFocusGet before its hit test and OnFocusLost if it
                // rejects, so only the control that accepts ends up with focus.
                control.OnFocusGet();
                if (control.OnTouchBegin(x, y))
                {
                    m_focusedControl = control;
                    return true;
                }

                control.OnFocusLost();
            }
            return processed;
        }
        //==========================================================================================
        public bool OnTouchMove(int x, int y, float deltaTime)
        {
            if (!m_enabled)
                return false;

            bool scrollConsumed = false;
            m_deltaTime = deltaTime;

            // The scroller receives mapped copies, so x and y stay raw for ProcessTouch, which
            // maps them itself.
            if (m_scroller != null)
            {
                int sx = x;
                int sy = y;
                TransformXY(ref sx, ref sy);
                bool cursorGoOutScroller;
                scrollConsumed = m_scroller.OnTouchMove(sx, sy, out cursorGoOutScroller);
                
                // When the cursor leaves the scroller, the focused control's touch is aborted and
                // focus is cleared without OnFocusLost.
                if (cursorGoOutScroller && m_focusedControl != null)
                {
                    m_focusedControl.OnTouchAbort(sx, sy);
                    m_focusedControl = null;
                }
            }

            if (m_focusedControl == null)
                return scrollConsumed;

            // ProcessTouch is the left operand, so the focused control still receives the move
            // even when the scroller has consumed it.
            return ProcessTouch(new TouchHandle(m_focusedControl.OnTouchMove), x, y) || scrollConsumed;
        }
        //==========================================================================================
        public bool OnTouchEnd(int x, int y, float deltaTime)
        {
            if (!m_enabled)
                return false;
            m_deltaTime = deltaTime;

            if (m_focusedControl != null)
            {
                // When the focused control accepts the end, the scroller's touch is aborted rather
                // than ended, so the scroller does not also handle it as a finished touch.
                if (ProcessTouch(new TouchHandle(m_focusedControl.OnTouchEnd), x, y))
                {
                    m_focusedControl = null;
                    if (m_scroller != null)
                    {
                        int sx = x;
                        int sy = y;
                        TransformXY(ref sx, ref sy);
                        m_scroller.OnTouchAbort(sx, sy);
                    }
                    return true;
                }
                // A control that rejected the end was already unfocused by ProcessTouch, and in
                // either case focus ends with the touch.
                m_focusedControl = null;
            }
            // Without a scroller, a touch end that no control accepted is unhandled.
            if (m_scroller == null)
                return false;

            TransformXY(ref x, ref y);
            return m_scroller.OnTouchEnd(x, y);
        }
        //==========================================================================================
        public bool OnTouchAbort(int x, int y, float deltaTime)
        {
            if (!m_enabled)
                return false;

            bool scrollUse = false;
            m_deltaTime = deltaTime;
            // The scroller is aborted first and the focused control second, and focus is cleared
            // whatever the control returns.
            if (m_scroller != null)
            {
                int sx = x;
                int sy = y;
                TransformXY(ref sx, ref sy);
                scrollUse = m_scroller.OnTouchAbort(sx, sy);
            }

            if (m_focusedControl == null)
                return scrollUse;           

            bool p = ProcessTouch(new TouchHandle(m_focusedControl.OnTouchAbort), x, y);
            m_focusedControl = null;
            
            return p || scrollUse;
        }
        //==========================================================================================
        private bool ProcessTouch(TouchHandle touchHandle, int x, int y)
        {
            if (m_focusedControl == null)
                return false;

            // Callers pass raw coordinates, and they are mapped here exactly once per call.
            TransformXY(ref x, ref y);

            // A disabled focused control or a false result drops focus with OnFocusLost, and the
            // touch counts as unhandled.
            if(m_focusedControl.enabled && touchHandle(x, y))
                return true;

            m_focusedControl.OnFocusLost();
            m_focusedControl = null;
            return false;
        }
        //==========================================================================================
        private void TransformXY(ref int x, ref int y)
        {
            // Scaling happens before the offset is subtracted: with m_scale 0.5 and m_x 100, a
            // touch at x 300 maps to 150 - 100 = 50.
            x = Mathf.RoundToInt(x * m_scale);
            y = Mathf.RoundToInt(y * m_scale);

            x -= m_x;
            y -= m_y;
        }
    }
}
