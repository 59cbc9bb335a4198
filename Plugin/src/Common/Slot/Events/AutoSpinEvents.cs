/*
 * Auto-spin notifications that each carry a spin count through BaseCountEvent; the four types
 * differ by class alone, so receivers tell start, resume, count update and end apart by type.
 */
namespace Plugin.Common.Slot.Events
{
    public class AutoSpinEvents
    {
        public class Start : BaseCountEvent
        {
            public Start(long count)
                : base(count)
            {
            }
        }

        public class Resume : BaseCountEvent
        {
            public Resume(long count)
                : base(count)
            {
            }
        }

        public class CountUpdate : BaseCountEvent
        {
            public CountUpdate(long count)
                : base(count)
            {
            }
        }

        public class End : BaseCountEvent
        {
            public End(long count)
                : base(count)
            {
            }
        }
    }
}
