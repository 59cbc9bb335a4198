/*
 * Message carrying the device token string, stored unchecked, so it may be null or empty.
 */
namespace Slots.Common.Events
{
    public class RemoteNotificationsRegisteredEvent
    {
        public RemoteNotificationsRegisteredEvent(string deviceToken)
        {
            DeviceToken = deviceToken;
        }

        public string DeviceToken { get; private set; }
    }
}
