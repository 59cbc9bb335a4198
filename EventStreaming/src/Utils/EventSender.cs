using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;

namespace EventStreaming.Utils
{
    /// <summary>
    /// Posts a batch as one JSON array of the events' data to the collector url.
    /// </summary>
    public class EventSender : IEventSender
    {
        private readonly HttpClient _client;

        public EventSender( HttpClient client )
        {
            _client = client;
        }

        public async Task SendEvents( string url, Queue<EventModel> events )
        {
            var json = JsonConvert.SerializeObject( events.Select( e => e.Data ) );
            using ( var content = new StringContent( json, Encoding.UTF8, "application/json" ) )
            using ( var response = await _client.PostAsync( url, content ).ConfigureAwait( false ) )
            {
                // A refused batch throws, so the dispatcher keeps it for the next dispatch.
                response.EnsureSuccessStatusCode();
            }
        }
    }
}
