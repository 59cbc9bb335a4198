using System.Threading;

namespace Slots.Common.Lobby
{
    /// <summary>
    /// Schedules the triggers that bring up personal offers during a session; Reset drops those
    /// scheduled for the previous login. No trigger source exists in the app yet.
    /// </summary>
    public class PersonalOffersTriggersScheduler
    {
        private CancellationTokenSource _scheduled = new CancellationTokenSource();

        public void Reset()
        {
            _scheduled.Cancel();
            _scheduled.Dispose();
            _scheduled = new CancellationTokenSource();
        }
    }
}
