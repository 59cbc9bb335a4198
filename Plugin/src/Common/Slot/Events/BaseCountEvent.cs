/*
 * Base for events that carry a single count, fixed at construction and read-only afterwards.
 */
namespace Plugin.Common.Slot.Events
{
    public abstract class BaseCountEvent
    {
        public long Count { get; private set; }

        protected BaseCountEvent(long count)
        {
            Count = count;
        }
    }
}
