using System;
using System.Linq;
using System.Threading.Tasks;
using XLog;

namespace BrivaRix.Common
{
    /// <summary>
    /// Tells the app's flow points (purchase made, out of coins, back in the lobby ...) to the
    /// features that may show something there; the flags of every handler are combined, so the
    /// caller knows what was shown in its place.
    /// </summary>
    public class ApplicationEventsAggregator
    {
        private static readonly Logger Log = LogManager.Default.GetLogger(typeof(ApplicationEventsAggregator).Name);

        /// <summary>
        /// Handlers run one after another, in the order they subscribed.
        /// </summary>
        public event Func<ApplicationEventType, Task<EventResultFlags>> EventRaised;

        public async Task<EventResultFlags> RaiseEvent(ApplicationEventType eventType)
        {
            Log.Info("Application event: " + eventType);
            var result = EventResultFlags.None;
            var handlers = EventRaised;
            if (handlers == null)
            {
                return result;
            }

            foreach (var handler in handlers.GetInvocationList().Cast<Func<ApplicationEventType, Task<EventResultFlags>>>())
            {
                result |= await handler(eventType);
            }
            return result;
        }
    }
}
