/*
 * Default UI element: it reports disabled and an empty rect, ignores writes to enabled and
 * visible, and Update does nothing.
 */
using UnityEngine;

namespace ui
{
    public class ControlBase
    {
        public virtual bool enabled { get { return false; } set { } }
        public virtual bool visible { set { } }
        public virtual Rect rect { get { return new Rect( 0f, 0f, 0f, 0f ); } }
        public virtual void Update() { }
    }
}
