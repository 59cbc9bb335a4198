/*
 * Fans touch callbacks out to a list of listeners, in list order. The group is itself a listener,
 * so groups can nest. Setting TouchPanel moves the subscription to Down, Move and Up from the old
 * panel to the new one. Wheel is not wired, and Cancel is forwarded only when called directly.
 */
using System.Collections.Generic;

namespace Evtero.Input
{
    public class TouchListenerGroup : ITouchListener
    {
        private TouchPanel panel;

        private List<ITouchListener> touchListeners;

        public TouchListenerGroup()
        {
            touchListeners = new List<ITouchListener>();
        }

        #region Public Members
        public TouchPanel TouchPanel
        {
            get
            {
                return panel;
            }
            set
            {
                // Unhooking first keeps a replaced panel from still driving this group; assigning
                // null just detaches.
                if (panel != null)
                {
                    panel.Down -= Begin;
                    panel.Move -= Move;
                    panel.Up -= End;
                }

                panel = value;

                if (panel != null)
                {
                    panel.Down += Begin;
                    panel.Move += Move;
                    panel.Up += End;
                }
            }
        }

        public List<ITouchListener> TouchListeners
        {
            get
            {
                return touchListeners;
            }
        }

        public virtual void Begin(Touch begin)
        {
            // Count is reread on every pass, so the loop sees additions and removals a listener
            // makes during dispatch.
            for (int i = 0; i < touchListeners.Count; i++)
            {
                touchListeners[i].Begin(begin);
            }
        }

        public virtual void Move(Touch begin, Touch move)
        {
            for (int i = 0; i < touchListeners.Count; i++)
            {
                touchListeners[i].Move(begin, move);
            }
        }

        public virtual void End(Touch begin, Touch up)
        {
            for (int i = 0; i < touchListeners.Count; i++)
            {
                touchListeners[i].End(begin, up);
            }
        }

        public virtual void Cancel()
        {
            for (int i = 0; i < touchListeners.Count; i++)
            {
                touchListeners[i].Cancel();
            }
        }
        #endregion Public Members
    }
}
