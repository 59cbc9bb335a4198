/*
 * Base for streamed events: a fixed type key plus an optional percent override.
 */
namespace EventStreaming
{
    public abstract class ESEventBase
    {
        public int? Percent;
        public readonly string event_type;

        protected ESEventBase(string eventType)
        {
            event_type = eventType;
        }
    }
}
