/*
 * Owns named UI layers, keeps them in priority order and routes a single touch at a time to them.
 * Touch begin walks the sorted layers from the highest priority down. The first enabled layer that
 * accepts the touch becomes focused and gets the later move, end and abort calls carrying the same
 * id, and an opaque layer stops the walk. Events raised by layers are queued for callers to read
 * through events and drop with ClearEvents. An "@lm_sort" event is not queued; it only asks the
 * next ManualUpdate to re-sort the layers.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

namespace ui
{
public class LayerManager
{
    /// <summary>
    /// m_layers keeps creation order and serves name lookups and teardown; m_sortedLayers holds the
    /// same layers in priority order for updates and touch dispatch.
    /// </summary>
    List<Layer> m_layers = new List<Layer>();
    List<Layer> m_sortedLayers = new List<Layer>();
    List<Event> m_events = new List<Event>(64);

    public LayerManager()
    {
        m_touch.onTouch = false;
        m_touch.id = -1;
        m_touch.focusedLayer = null;
    }

    public void Destroy()
    {
        m_sortedLayers.Clear();
        foreach (Layer layer in m_layers)
        {
            layer.Destroy();
        }
        m_layers.Clear();
        m_events.Clear();
    }


    public Event[] events
    {
        get
        {
            // ToArray returns a new array, so events queued while a caller walks the result do not
            // change it.
            return m_events.ToArray();
        }
    }

    public void ClearEvents()
    {
        m_events.Clear();
    }

    /// <summary>
    /// Sorts in descending priority: a higher renderLayer comes first, and within one renderLayer a
    /// higher order comes first, so orders 5 and 2 sort as 5, then 2.
    /// </summary>
    private int LayerComparer(Layer l1, Layer l2)
    {
        if (l1.renderLayer != l2.renderLayer)
        {
           return l1.renderLayer > l2.renderLayer ? -1 : 1; 
        }
        if (l1.order > l2.order)
        {
            return -1;
        }
        else if (l1.order < l2.order)
        {
            return 1;
        }
        return 0;
    }

    // layer create/destroy
    public Layer CreateLayer(string name, Renderer2D.RenderLayer renderLayer)
    {
        // Layer names are unique; asking for a name that is already in use returns null and leaves
        // the existing layer in place.
        if (GetLayer(name) != null)
        {
            return null;
        }
        // The layer reports its events through OnEvent, which is how they reach the queue.
        Layer layer =  new Layer(name, renderLayer,
            new Control.EventHandler(OnEvent));
        m_layers.Add(layer);
        m_sortedLayers.Add(layer);
        m_sortedLayers.Sort(LayerComparer);
        return layer;
    }

    public void DestroyLayer(string name)
    {
        Layer l = GetLayer(name);
        if (l == null)
        {
            return;
        }
        // Destroying the focused layer mid-touch ends the touch, so later move and end calls for
        // that id return false.
        if (m_touch.onTouch && m_touch.focusedLayer == l)
        {
            m_touch.onTouch = false;
        }
        m_layers.Remove(l);
        m_sortedLayers.Remove(l);
        l.Destroy();
    }

    // called to manual update each layer
    public void ManualUpdate()
    {
        // Sorting is deferred to here and runs only when an "@lm_sort" event has flagged it; the
        // flag starts true.
        if (m_sortLayers)
        {
            m_sortLayers = false;
            m_sortedLayers.Sort(LayerComparer);
        }
        foreach (Layer layer in m_sortedLayers)
        {
            layer.ManualUpdate();
        }
    }

    // touch handling for layers
    public bool OnTouchBegin(int id, int x, int y, float deltaTime)
    {
        // Only one touch is tracked; a second touch that begins before the first ends is rejected.
        if (m_touch.onTouch)
        {
            return false;
        }
        m_touch.onTouch = true;
        m_touch.id = id;
        m_touch.focusedLayer = null;
        foreach (Layer layer in m_sortedLayers)
        {
            if (!layer.enabled)
            {
                continue;
            }
            
            bool res = layer.OnTouchBegin(x, y, deltaTime);
            if (res)
            {
                m_touch.focusedLayer = layer;
                return true;
            }
            else if (layer.opaque)
            {
                return true;
            }
        }
        // No layer claimed the touch, so nothing is tracked and the next begin can start fresh.
        m_touch.onTouch = false;
        return false;
    }

    public bool OnTouchMove(int id, int x, int y, float deltaTime)
    {
        if (!m_touch.onTouch || m_touch.id != id)
        {
            return false;
        }
        if (m_touch.focusedLayer == null)
        {
            // helper for black overlay when app popup is active            
            return true;
        }
        Layer l = m_touch.focusedLayer;
        if (l.enabled)
        {
            bool res = l.OnTouchMove(x, y, deltaTime);
            if (res)
            {
                return true;
            }
        }
        return false;
    }

    public bool OnTouchEnd(int id, int x, int y, float deltaTime)
    {
        if (!m_touch.onTouch || m_touch.id != id)
        {
            return false;
        }
        Layer l = m_touch.focusedLayer;
        m_touch.focusedLayer = null;
        m_touch.onTouch = false;
        if (l == null)
        {
            // helper for black overlay when app popup is active            
            return true;
        }
        if (l.enabled)
        {
            bool res = l.OnTouchEnd(x, y, deltaTime);
            if (res)
            {
                return true;
            }
        }
        return false;
    }

    public bool OnTouchAbort(int id, int x, int y, float deltaTime)
    {
        if (!m_touch.onTouch || m_touch.id != id)
        {
            return false;
        }
        Layer l = m_touch.focusedLayer;
        m_touch.focusedLayer = null;
        m_touch.onTouch = false;
        if (l == null)
        {
            // helper for black overlay when app popup is active            
            return true;
        }
        if (l.enabled)
        {
            bool res = l.OnTouchAbort(x, y, deltaTime);
            if (res)
            {
                return true;
            }
        }
        return false;
    }

    bool m_sortLayers = true;

    // events handling
    void OnEvent(Event e)
    {
        if (e == null)
        {
            return;
        }

        if (e.name == "@lm_sort")
        {
            m_sortLayers = true;
            return;
        }

        // OnEvent is attached to the event before it is queued.
        e.SetEventHandler(OnEvent);
        m_events.Add(e);
    }

    private Layer GetLayer(string name)
    {
        // Linear search in creation order; names are unique because CreateLayer rejects
        // duplicates.
        foreach (Layer r in m_layers)
        {
            if (r.name == name)
            {
                return r;
            }
        }
        return null;
    }

    /// <summary>
    /// State of the single tracked touch. A null focusedLayer while onTouch is set means an opaque
    /// layer swallowed the touch.
    /// </summary>
    private struct Touch
    {
        public bool onTouch;
        public int id;
        public Layer focusedLayer;
    };

    private Touch m_touch = new Touch();
}

}
