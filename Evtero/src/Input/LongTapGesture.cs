/*
 * Raises LongTap when a touch is held for Duration milliseconds without moving too far. Begin arms
 * a one-shot timer, and Move records the largest squared distance from the start point. End and
 * Cancel clear that state and stop the timer, and the timer callback posts its check onto the
 * synchronization context.
 */
using System;
using System.Threading;

namespace Evtero.Input
{
    public class LongTapGesture : ITouchListener
    {
        private SynchronizationContext context;
        private Timer timer;
        private Touch beginTouch;
        private int squareDistance;
        
        public event Action<Touch> LongTap;
        
        public int Threshold
        {
            get; set;
        }

        public int Duration
        {
            get; set;
        }
        
        public LongTapGesture(int treshold, int duration, SynchronizationContext context)
        {
            // The timer is created stopped: Timeout.Infinite for both due time and period means
            // nothing fires until Begin.
            timer = new Timer(TimerCallback, null, Timeout.Infinite, Timeout.Infinite);
            
            Threshold = treshold;
            Duration = duration;
            this.context = context;
        }
        
        public void Begin(Touch begin)
        {
            beginTouch = begin;
            
            // A period of 0 makes the timer fire once, Duration milliseconds after the press.
            timer.Change(Duration, 0);
        }

        public void Move(Touch begin, Touch move)
        {
            int dx = begin.Location.X - move.Location.X;
            int dy = begin.Location.Y - move.Location.Y;

            int result = dx*dx + dy*dy;

            // Keeps the maximum, so a touch that moves away and comes back still counts as having
            // moved.
            if (result > squareDistance)
            {
                squareDistance = result;
            }
        }

        public void End(Touch begin, Touch end)
        {
            Cancel();
        }
        
        public void Cancel()
        {
            squareDistance = 0;
            beginTouch = null;
            
            // A due time of -1, which is Timeout.Infinite, cancels the pending callback.
            timer.Change(-1, 0);
        }
        
        private void TimerCallback(object state)
        {
            context.Post(o =>
            {
                // Threshold is compared with a squared distance, so the default of 200 allows
                // about 14 units of drift. A null beginTouch means the touch already ended or was
                // cancelled.
                if (beginTouch != null && squareDistance < Threshold && LongTap != null)
                {
                    LongTap(beginTouch);
                }
                
            }, null);
        }
        
        public void Dispose()
        {
            timer.Dispose();
        }
        
        public static int DefaultLongTapDuration = 750;
        public static int DefaultThreshold = 200;
    }
}
