/*
 * Turns recognized gestures into touch events. It subscribes to the group's long-tap, swipe and
 * tap events and adds the group as a listener. Touches converted by the base class therefore reach
 * the recognizers, and their results leave through the same Translated event.
 */
using Evtero.Events;
using Evtero.Graphics;
using System.Threading;

namespace Evtero.Input
{
    public class GesturesTranslator : TouchTranslator
    {
        private readonly GesturesGroup group;

        public GesturesTranslator(IGraphicsAdapter adapter, SynchronizationContext context)
            : base (adapter)
        {
            group = new GesturesGroup(context);

            group.LongTap.Listener.LongTap += OnLongTap;
            group.Swipe.Listener.Swipe += OnSwipe;
            group.Tap.Listener.Tap += OnTap;

            this.TouchListeners.Add(group);
        }
        
        public GesturesGroup GesturesGroup
        {
            get
            {
                return group;
            }
        }

        private void OnLongTap(Touch touch)
        {
            DoTranslate(new LongTouchEvent(touch));
        }

        private void OnSwipe(Touch t, SwipeDirection direction)
        {
            DoTranslate(new SwipeEvent(t, direction));
        }

        private void OnTap(Touch touch)
        {
            DoTranslate(new TapEvent(touch));
        }
    }
}
