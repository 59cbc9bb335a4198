/*
 * Fires Tap on release if, since the matching press, the touch never strayed Threshold or more in
 * squared distance from its start point. Begin resets and arms the recognizer; End reports and
 * then resets.
 */
using System;

namespace Evtero.Input
{
    public class TapGesture : ITouchListener
    {
        private int squareDistance;
        private bool started;

        public int Threshold;
        
        public event Action<Touch> Tap;

        public static int DefaultThreshold = 200;
        
        public TapGesture(int treshold)
        {
            Threshold = treshold;
        }

        public void Begin(Touch begin)
        {
            Cancel();
            
            started = true;
        }

        public void Move(Touch begin, Touch move)
        {
            if (!started)
            {
                return;
            }

            int dx = begin.Location.X - move.Location.X;
            int dy = begin.Location.Y - move.Location.Y;

            int result = dx*dx + dy*dy;

            // Records the largest squared offset seen; with the default of 200 that allows about
            // 14 units.
            if (result > squareDistance)
            {
                squareDistance = result;
            }
        }

        public void End(Touch begin, Touch end)
        {
            // A release with no preceding Begin, or one that comes after Cancel, reports nothing.
            if (started)
            {
                if (squareDistance < Threshold && Tap != null)
                {
                    Tap(begin);
                }
            }
            
            Cancel();
        }

        public void Cancel()
        {
            squareDistance = 0;
            started = false;
        }
    }
}
