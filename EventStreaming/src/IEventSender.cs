using System.Collections.Generic;
using System.Threading.Tasks;

namespace EventStreaming
{
    public interface IEventSender
    {
        /// <summary>
        /// Sends one batch of events to the collector at url. Throws when the batch is not
        /// accepted, so the dispatcher keeps it for retry.
        /// </summary>
        Task SendEvents( string url, Queue<EventModel> events );
    }
}
