using System;

namespace Slots.Common.Notifications
{
    /// <summary>
    /// Schedules the one local reminder the platform shows while the game is not running.
    /// </summary>
    public interface INotificationProcessor
    {
        void CancelNotification();

        void ScheduleNotification(LocalNotificationMessage message, TimeSpan time);
    }
}
