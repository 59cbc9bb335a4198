/*
 * Message carrying the new enabled flag, fixed when it is constructed.
 */
namespace Slots.Common.Events
{
    public class NotificationsEnabledChangedEvent
    {
        public NotificationsEnabledChangedEvent(bool enabled)
        {
            Enabled = enabled;
        }

        public bool Enabled { get; private set; }
    }
}
