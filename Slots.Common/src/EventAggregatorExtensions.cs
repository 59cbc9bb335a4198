using System;
using System.Threading.Tasks;

namespace Slots.Common
{
    /// <summary>
    /// The typed forms of sending a message object.
    /// </summary>
    public static class EventAggregatorExtensions
    {
        public static void SendMessage<T>(this IEventAggregator aggregator, T message)
        {
            aggregator.SendMessage((object)message);
        }

        /// <summary>
        /// With a marshal the listeners run through it; without one, at once.
        /// </summary>
        public static void SendMessage<T>(this IEventAggregator aggregator, T message, Func<Action, Task> marshal)
        {
            if (marshal == null)
            {
                aggregator.SendMessage((object)message);
            }
            else
            {
                aggregator.SendMessageAsync(message, marshal);
            }
        }

        public static void SendMessageAsync<T>(this IEventAggregator aggregator, T message)
        {
            aggregator.SendMessageAsync((object)message);
        }
    }
}
