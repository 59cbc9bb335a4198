/*
 * Detects a swipe. After a press, each move step is classified into one of four directions by its
 * larger axis, and the gesture survives only while every step keeps the first direction. On
 * release it fires Swipe if the summed squared step lengths, divided by the elapsed time, exceed
 * 3.
 */
using System;

namespace Evtero.Input
{
    public class SwipeGesture : ITouchListener
    {
        private int squareDistance;
        private SwipeDirection prevDirection;
        private Touch prevTouch;

        public Action<Touch, SwipeDirection> Swipe;
        
        public void Begin(Touch begin)
        {
            Cancel();
     
            prevTouch = begin;
        }

        public void Move(Touch begin, Touch move)
        {
            if (prevTouch == null)
            {
                return;
            }

            int dx = prevTouch.Location.X - move.Location.X;
            int dy = prevTouch.Location.Y - move.Location.Y;

            int adx = dx < 0 ? -dx : dx;
            int ady = dy < 0 ? -dy : dy;

            // A step with equal horizontal and vertical movement keeps the previous direction.
            SwipeDirection d = prevDirection;

            #region Direction

            if (adx > ady)
            {
                // dx is the previous X minus the current X, so a positive value means the finger
                // moved left. In the same way, a positive dy means up.
                if (dx > 0)
                {
                    d = SwipeDirection.Left;
                }
                else if (dx < 0)
                {
                    d = SwipeDirection.Right;
                }
            }
            else if (adx < ady)
            {
                if (dy > 0)
                {
                    d = SwipeDirection.Up;
                }
                else if (dy < 0)
                {
                    d = SwipeDirection.Down;
                }
            }
            #endregion

            if (prevDirection == SwipeDirection.Unknown || prevDirection == d)
            {

                prevTouch = move;
                prevDirection = d;

                // This is a sum of squared step lengths, not the squared total distance: steps of
                // 3 and 4 units add 9 and 16.
                squareDistance += (dx*dx + dy*dy);
            }
            else
            {
                // A change of direction abandons the gesture. Later moves then return early
                // because prevTouch is null.
                Cancel();
            }
        }

        public void End(Touch begin, Touch up)
        {
            if (prevTouch == null || prevDirection == SwipeDirection.Unknown)
            {
                return;
            }

            // Sprawdza szybkość
            long min = up.Time - begin.Time;

            // Worked example: 2000 accumulated over 250 ms gives 8 by integer division, which
            // passes. A zero elapsed time never fires.
            if (min > 0 && squareDistance/min > 3 && Swipe != null)
            {
                Swipe (begin, prevDirection);
            }

            Cancel();
        }
        
        public void Cancel()
        {
            prevTouch = null;
            prevDirection = SwipeDirection.Unknown;

            squareDistance = 0;
        }
    }
}
