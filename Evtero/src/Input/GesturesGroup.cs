/*
 * Bundles one long-tap, one swipe and one tap recognizer, each wrapped in a reference-counted
 * handle bound to this group. The recognizers are built here but are not in the group's listener
 * list. A recognizer starts receiving touches only once a caller retains its handle.
 */
using System.Threading;

namespace Evtero.Input
{
    public class GesturesGroup : TouchListenerGroup
    {
        private TouchListenerRef<LongTapGesture> longTapGesture;
        private TouchListenerRef<SwipeGesture> swipeGesture;
        private TouchListenerRef<TapGesture> tapGesture;
        
        public GesturesGroup(SynchronizationContext context)
        {
            // The synchronization context is passed through so that long-tap results, which a
            // timer raises, are posted back onto it.
            longTapGesture = new TouchListenerRef<LongTapGesture>(this, new LongTapGesture(LongTapGesture.DefaultThreshold, LongTapGesture.DefaultLongTapDuration, context));
            swipeGesture = new TouchListenerRef<SwipeGesture>(this, new SwipeGesture());
            tapGesture = new TouchListenerRef<TapGesture>(this, new TapGesture(TapGesture.DefaultThreshold));
        }
        
        public TouchListenerRef<LongTapGesture> LongTap
        {
            get
            {
                return longTapGesture;
            }
        }
        
        public TouchListenerRef<SwipeGesture> Swipe
        {
            get
            {
                return swipeGesture;
            }
        }
         
        public TouchListenerRef<TapGesture> Tap
        {
            get
            {
                return tapGesture;
            }
        }
    }
}
