/*
 * Scrolls a layer by keeping a visible rectangle inside a larger scrollable one and passing the
 * resulting offset to the layer's SetXY. Each touch sample moves the visible rect against the
 * finger and clamps it to the scrollable bounds. The layer is moved only after the total drag
 * reaches 1% of the screen width. On release, recent samples give a speed for a decelerating free
 * scroll that ManualUpdate advances each frame. When a horizontal page step is set, the free
 * scroll lands on a page boundary instead. Init must run first, because recording a sample reads
 * the layer's touch delta time.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

namespace ui
{
public class LayerScroller
{
    public LayerScroller()
    {
        
    }

    public void Init(Rect scrollableRect, Rect visibleRect, float freeScrollDuration, Layer layer)
    {
        Init(scrollableRect, visibleRect, freeScrollDuration, layer, false);
    }

    /// <summary>
    /// With ownedByLayer false, an event transmitter is created on the layer so its touches come
    /// straight here; with true, the caller must forward touches itself.
    /// </summary>
    public void Init(Rect scrollableRect, Rect visibleRect, float freeScrollDuration, Layer layer, bool ownedByLayer)
    {
        if (layer == null)
        {
            return;
        }

        m_layer = layer;
        
        m_scrollableRect = scrollableRect;
        m_visibleRect = visibleRect;

        // The shifts make the offsets sent to the layer relative to the starting visible rect. A
        // rect that starts at x=100 and is scrolled to x=130 moves the layer to x=-30.
        m_xShift = -visibleRect.x;
        m_yShift = -visibleRect.y;

        m_freeScrollDuration = freeScrollDuration;

        m_minScrollDist = UI.screenWidth * MIN_TOUCH_SCROLL_DISTANCE;

        // The scrollable area is grown to at least the visible size, so the clamp range in
        // UpdateTouchPos is never negative.
        if (m_scrollableRect.width < m_visibleRect.width)
        {
            m_scrollableRect.width = m_visibleRect.width;
        }

        if (m_scrollableRect.height < m_visibleRect.height)
        {
            m_scrollableRect.height = m_visibleRect.height;
        }

        if (!ownedByLayer)
        {
            EventTransmitter.Params p;
            p.onTouchBeginDelegate = OnTouchBegin;
            p.onTouchMoveDelegate = OnTouchMove;
            p.onTouchEndDelegate = OnTouchEnd;
            p.onTouchAbortDelegate = OnTouchAbort;
            m_layer.CreateEventTransmitter(p);
        }

        

        m_onFreeScroll = false;
        m_freeScrollStartPos = Vector2.zero;
        m_freeScrollSpeed = Vector2.zero;
        m_freeScrollA = Vector2.zero;
        m_freeScrollTime = 0;

        m_touchRef.x = 0;
        m_touchRef.y = 0;
        m_touchRef.dx = 0;
        m_touchRef.dy = 0;
        m_touchRef.deltaTime = 0.0f;

        // The distance is set to the threshold so this first UpdateTouchPos does apply SetXY on
        // the layer. It is then reset so the first real drag starts counting from zero.
        m_touchDistance = m_minScrollDist;
        
        UpdateTouchPos((int)m_visibleRect.x, (int)m_visibleRect.y, false);

        m_touchDistance = 0.0f;
    }

    public int currentPage
    {
        get
        {
            if (m_xScrollStep <= 0.0f)
            {
                return -1;
            }
            // For example, visible x 610 with a step of 300 gives round(2.03) = page 2; -1 means
            // paging is off.
            return Mathf.RoundToInt(m_visibleRect.x / m_xScrollStep);
        }
    }

    public Rect scrollableRect
    {
        get
        {
            return m_scrollableRect;
        }
    }

    public bool onScroll
    {
        get
        {
            return m_onScroll || m_onFreeScroll;
        }
    }

    public void SetScrollStep(float xStep)
    {
        if (m_onScroll || m_onFreeScroll)
        {
            return;
        }

        // Changes are ignored while scrolling; zero or a negative step turns paging off.
        m_xScrollStep = xStep > 0 ? xStep : 0.0f;
    }

    public void GetXY(out int x, out int y)
    {
        x = Mathf.RoundToInt(m_visibleRect.x);
        y = Mathf.RoundToInt(m_visibleRect.y); 
    }

    public void SetXY(int x, int y)
    {
        if (m_onScroll || m_onFreeScroll)
        {
            return;
        }

        // Zeroing the reference and the rect makes UpdateTouchPos(-x, -y) set the rect to exactly
        // (x, y) before clamping: 0 + (0 - (-x)) = x.
        m_touchRef.x = 0;
        m_touchRef.y = 0;

        m_visibleRect.x = 0.0f;
        m_visibleRect.y = 0.0f;

        UpdateTouchPos(-x, -y, false);
    }

    /// <summary>
    /// Set current page, starting from 0.
    /// </summary>
    /// <param name="page">Integer number from 0 to infinity.</param>
    public void SetCurrentPage(int page)
    {
        if (m_xScrollStep <= 0.0f || m_onScroll || m_onFreeScroll)
        {
            return;
        }

        m_touchRef.x = 0;
        m_touchRef.y = 0;

        m_visibleRect.x = 0.0f;
        m_visibleRect.y = 0.0f;

        // Page 3 with a step of 300 puts the visible x at 900, clamped to the scrollable bounds
        // like any other position.
        UpdateTouchPos((int)(-m_xScrollStep * (float)page), 0, false);
    }

    public void List(bool left)
    {
        if (m_onScroll || m_onFreeScroll || m_xScrollStep <= 0.0f)
        {
            return;
        }

        m_onFreeScroll = true;
        m_freeScrollTime = dri.App.realTime;

        // Targets the next page boundary in the chosen direction. With x 610 and step 300, right
        // gives round(910/300)*300 = 900 and left gives round(310/300)*300 = 300.
        int x = Mathf.RoundToInt(Mathf.Round((m_visibleRect.x + (left ? -m_xScrollStep : m_xScrollStep)) / m_xScrollStep) * m_xScrollStep);

        m_freeScrollStartPos = new Vector2(m_visibleRect.x, m_visibleRect.y);
        // The free scroll feeds positions through UpdateTouchPos like a virtual finger, so the
        // reference starts at the current position.
        m_touchRef.x = (int)m_visibleRect.x;
        m_touchRef.y = (int)m_visibleRect.y;

        // Speed and deceleration are chosen so the motion covers the distance d and stops exactly
        // at the duration T. With v = 2d/T and a = -v/T, v*T + a*T*T/2 = d; for d=300 and T=0.5,
        // v=1200 and a=-2400.
        m_freeScrollSpeed = new Vector2(x - m_visibleRect.x, 0) * 2 / m_freeScrollDuration;
        m_freeScrollA = -m_freeScrollSpeed / m_freeScrollDuration;
    }

    #region Touch processing

    public bool OnTouchBegin(int x, int y)
    {
        if (m_onScroll)
        {
            return false;
        }

        // A touch outside the visible rect is not claimed and scrolling does not start.
        if (!m_visibleRect.Contains(new Vector2(x, y)))
        {
            return false;
        }

        // A new touch cancels any running free scroll and restarts the drag distance and the
        // sample history.
        m_touchDistance = 0;
        m_touches.Clear();

        SetTouchRef(x, y);
        m_onScroll = true;
        m_onFreeScroll = false;
        return true;
    }

    public bool OnTouchMove(int x, int y, out bool scrolled)
    {
        scrolled = false;
        if (!m_onScroll)
        {
            return false;
        }

        UpdateTouchPos(x, y, true);
        // scrolled becomes true once the total movement reaches the minimum scroll distance, which
        // lets a caller tell a drag from a tap.
        scrolled = m_touchDistance >= m_minScrollDist;
        return true;
    }
    public bool OnTouchMove(int x, int y)
    {
        if (!m_onScroll)
        {
            return false;
        }

        UpdateTouchPos(x, y, true);
        return true;
    }

    public bool OnTouchEnd(int x, int y)
    {
        if (!m_onScroll)
        {
            return false;
        }

        m_onScroll = false;
        // The release point is recorded as the last sample before the free scroll speed is worked
        // out from the history.
        UpdateTouchPos(x, y, false);
        SetOnFreeScroll();

        //Clear all touches
        m_touches.Clear();
        
        return true;
    }

    public bool OnTouchAbort(int x, int y)
    {
        if (!m_onScroll)
        {
            return false;
        }

        // An abort stops the drag without starting a free scroll.
        m_onScroll = false;
       
        //Clear all touches
        m_touches.Clear();  
            
        return true;
    }

    #endregion

    #region Private functions
     
    public void ManualUpdate()
    {
        // The free scroll is not advanced while a finger is down.
        if (m_onScroll || !m_onFreeScroll)
        {
            return;
        }
        // 0.0 .. m_freeScrollDuration;
        float t = dri.App.realTime - m_freeScrollTime;

        // Clamping t to the duration lands the motion exactly on its end position and ends the
        // free scroll.
        if (t > m_freeScrollDuration)
        {
            t = m_freeScrollDuration;
            m_onFreeScroll = false;
        }
        Vector2 dPos = m_freeScrollStartPos + m_freeScrollSpeed * t + m_freeScrollA * (t * t * 0.5f);
        UpdateTouchPos(Mathf.RoundToInt(dPos.x), Mathf.RoundToInt(dPos.y), onlyRender: false);
    }

    private struct TouchRef
    {
        public int x;
        public int y;
        public int dx;
        public int dy;
        public float deltaTime;
    }

    /// <summary>
    /// Starts the free scroll after a release. It walks back through the samples, adding their
    /// delta times while the sum stays within SPEED_VECTOR_DETECTION_TIME, and divides the movement
    /// by that time. With every sample 0.016 s apart, the sum is 0.032, becomes 0.048 at index
    /// Count-2 and stops before 0.064. The speed is then the last step's movement divided by 0.048.
    /// </summary>
    private void SetOnFreeScroll()
    {
        m_onFreeScroll = false;
        if (m_freeScrollDuration <= 0.0f || //We have no free scroll
            m_touches.Count < 2)//We have only one point in history
        {
            return;
        }

        //Find out average delta time between Last point and points before
        TouchRef lastTouch = m_touches[m_touches.Count - 1];
        TouchRef prevTouch = m_touches[m_touches.Count - 2];
        float averageDeltaTime = lastTouch.deltaTime + prevTouch.deltaTime;
        int movePrevTouchIndex = -1;//If we'd not find previous touch to sustain limit
        for (int i = m_touches.Count - 2; i >= 0; i--)
        {
            TouchRef touch = m_touches[i];
            if (averageDeltaTime + touch.deltaTime > SPEED_VECTOR_DETECTION_TIME)
            {
                break;
            }

            averageDeltaTime += touch.deltaTime;
            movePrevTouchIndex = i;
        }

        if (movePrevTouchIndex != -1)
        {
            prevTouch = m_touches[movePrevTouchIndex];
        }

        // Samples with no elapsed time would divide by zero, so no free scroll starts.
        if (averageDeltaTime <= 0.0f)
        {
            return;
        }

        m_freeScrollTime = dri.App.realTime;
        m_onFreeScroll = true;

        m_freeScrollStartPos = new Vector2(lastTouch.x, lastTouch.y);

        // Without paging, the release speed decays to zero over the duration, covering
        // speed*duration/2.
        if (m_xScrollStep <= 0.0f)//No pages, so no in-page aligh
        {
            m_freeScrollSpeed = new Vector2(lastTouch.x - prevTouch.x, lastTouch.y - prevTouch.y) / averageDeltaTime;
            m_freeScrollA = -m_freeScrollSpeed / m_freeScrollDuration;
            return;
        }

        m_onFreeScroll = true;
        // Picks a page boundary from the direction of the last movement: positive floors, negative
        // ceils and none rounds. With visible x 650 and step 300 (2.17 pages), that gives 600, 900
        // or 600.
        float pagesCount = m_visibleRect.x / m_xScrollStep;
        if (lastTouch.x - prevTouch.x > 0)
        {
            pagesCount = Mathf.Floor(pagesCount);
        }
        else if (lastTouch.x - prevTouch.x < 0)
        {
            pagesCount = Mathf.Ceil(pagesCount);
        }
        else
        {
            pagesCount = Mathf.Round(pagesCount);
        }
        int dx = (int)(pagesCount * m_xScrollStep);
        // The virtual finger moves by visible.x - dx, which UpdateTouchPos turns into the opposite
        // move of the rect. From 650 to 600 the finger moves +50 and the rect moves -50. The y
        // part reuses the last sample's y step.
        m_freeScrollSpeed = new Vector2(m_visibleRect.x - dx, m_touchRef.dy) * 2 / m_freeScrollDuration;
        m_freeScrollA = -m_freeScrollSpeed / m_freeScrollDuration;
    }

    /// <summary>
    /// Moves the rect against the finger: a finger moving right by 10 lowers visible x by 10. The
    /// rect is clamped to [scrollable.x, scrollable.xMax - width], so a 1000-wide area at x=0 with
    /// a 400-wide view allows x from 0 to 600.
    /// </summary>
    private void UpdateTouchPos(int x, int y, bool onlyRender)
    {
        m_visibleRect.x += m_touchRef.x - x;
        m_visibleRect.y += m_touchRef.y - y;

        SetTouchRef(x, y);
        
        m_touchDistance += Mathf.Abs(m_touchRef.dx) + Mathf.Abs(m_touchRef.dy);

        if (m_visibleRect.x < m_scrollableRect.x)
        {
            m_visibleRect.x = m_scrollableRect.x;
        }
        if (m_visibleRect.x > m_scrollableRect.xMax - m_visibleRect.width)
        {
            m_visibleRect.x = m_scrollableRect.xMax - m_visibleRect.width;
        }

        if (m_visibleRect.y < m_scrollableRect.y)
        {
            m_visibleRect.y = m_scrollableRect.y;
        }
        if (m_visibleRect.y > m_scrollableRect.yMax - m_visibleRect.height)
        {
            m_visibleRect.y = m_scrollableRect.yMax - m_visibleRect.height;
        }
        
        if (m_touchDistance >= m_minScrollDist && m_layer != null)
        {
            // onlyRender is true during drags and false for releases, free scroll and explicit
            // positioning.
            m_layer.SetXY(-Mathf.RoundToInt(m_visibleRect.x + m_xShift), -Mathf.RoundToInt(m_visibleRect.y + m_yShift), onlyRender);
        }
    }

    /// <summary>
    /// Stores the step from the previous reference and appends the sample to the history; m_layer
    /// must be set before this runs.
    /// </summary>
    private void SetTouchRef(int x, int y)
    {
        m_touchRef.dx = x - m_touchRef.x;
        m_touchRef.dy = y - m_touchRef.y;
        m_touchRef.x = x;
        m_touchRef.y = y;
        m_touchRef.deltaTime = m_layer.currentTouchDeltaTime;
        m_touches.Add(m_touchRef);
    }

    #endregion

    private Rect m_scrollableRect;
    private Rect m_visibleRect;

    private Vector2 m_freeScrollStartPos = Vector2.zero;
    private Vector2 m_freeScrollSpeed = Vector2.zero;
    private Vector2 m_freeScrollA = Vector2.zero;
    private float m_freeScrollDuration;

    private bool m_onScroll;

    TouchRef m_touchRef;
    float m_touchDistance;
    Layer m_layer;
    bool m_onFreeScroll;
    float m_xScrollStep;
    float m_freeScrollTime;
    List<TouchRef> m_touches = new List<TouchRef>(64);
    float m_xShift;
    float m_yShift;

    float m_minScrollDist;

    /// <summary>
    /// Length of the sample window, in seconds, used to measure the release speed.
    /// </summary>
    const float SPEED_VECTOR_DETECTION_TIME = 0.05f;
    /// <summary>
    /// Fraction of the screen width a drag must travel before the layer starts moving.
    /// </summary>
    const float MIN_TOUCH_SCROLL_DISTANCE = 0.01f;
}

}
