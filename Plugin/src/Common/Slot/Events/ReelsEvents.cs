/*
 * Data-free marker events for reel acceleration, deceleration, stop and touch, told apart by type
 * alone.
 */
namespace Plugin.Common.Slot.Events
{
    public class ReelsEvents
    {
        public class Accelerate
        {
        }

        public class Decelerate
        {
        }

        public class Stop
        {
        }

        public class Touch
        {
        }
    }
}
