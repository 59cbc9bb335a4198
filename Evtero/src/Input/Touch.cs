/*
 * A touch sample: a location and a timestamp, both fixed at construction. The gestures compare
 * locations and subtract timestamps.
 */
using System;
using Evtero.Input;

namespace Evtero.Input
{
    public class Touch
    {
        private Point location;
        private long time;

        public Touch(Point position, long time)
        {
            this.time = time;
            location = position;
        }

        public long Time
        {
            get
            {
                return time;
            }
        }

        public Point Location
        {
            get
            {
                return location;
            }
        }

        public override string ToString()
        {
            // Shows only the coordinates, not the time.
            return String.Format("Touch:  ({0}," + "{1})", Location.X, Location.Y);
        }
    }
}
