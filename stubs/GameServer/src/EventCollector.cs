// Stand-in of the event-streaming collector (see Server): serves its config and keeps the batches sent.
using System;
using System.Collections.Generic;
using System.Linq;
using EventStreaming;
using EventStreaming.DTO;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace GameServer
{
    /// <summary>
    /// The event-streaming collector and its config: GET config gives a LogConfig that sends every
    /// event type of the app (each ESEventBase in Slots.Common) to POST collect, which keeps the
    /// batches.
    /// </summary>
    public class EventCollector
    {
        // The types of the event classes that take theirs in the constructor (MonetizationDialogEvent,
        // PaymentPageEvent), as the app's EventStreamPaymentsWriter names them.
        private static readonly string[] ConstructedEventTypes =
        {
            "monetization_dialog_impression", "monetization_dialog_user_action", "payment_page_impression", "payment_page_user_action"
        };

        private readonly List<JObject> _events = new List<JObject>();

        /// <summary>
        /// Event types the config asks only of users whose id's last two digits fall in the range
        /// (min, max): its user_id_range.
        /// </summary>
        public readonly Dictionary<string, int[]> UserIdRanges = new Dictionary<string, int[]>();

        /// <summary>
        /// The events collected so far, oldest first.
        /// </summary>
        public List<JObject> Events
        {
            get
            {
                lock (_events)
                {
                    return new List<JObject>(_events);
                }
            }
        }

        public string Answer(string method, string body, string baseUrl, out int status)
        {
            status = 200;
            switch (method)
            {
                case "config":
                    return JsonConvert.SerializeObject(new LogConfig<Dictionary<string, object>>
                    {
                        base_url = baseUrl + "collect",
                        version = "1",
                        base_percent = 100,
                        base_info = new Dictionary<string, object>(),
                        events = EventTypes().Concat(ConstructedEventTypes).Select(type => UserIdRanges.ContainsKey(type)
                            ? new Dictionary<string, object> { { "event_type", type }, { "user_id_range", new { min = UserIdRanges[type][0], max = UserIdRanges[type][1] } } }
                            : new Dictionary<string, object> { { "event_type", type } }).ToArray()
                    });
                case "collect":
                    var batch = JArray.Parse(body);
                    lock (_events)
                    {
                        _events.AddRange(batch.OfType<JObject>());
                    }
                    return string.Empty;
                default:
                    status = 404;
                    return string.Empty;
            }
        }

        /// <summary>
        /// Each event class sets its type in its constructor, so one is built with default
        /// arguments to read it.
        /// </summary>
        private static IEnumerable<string> EventTypes()
        {
            var types = typeof(Slots.Common.Network.RpcAddresses).Assembly.GetTypes()
                .Where(t => !t.IsAbstract && t.IsSubclassOf(typeof(ESEventBase)));
            foreach (var type in types)
            {
                string eventType = null;
                foreach (var constructor in type.GetConstructors())
                {
                    try
                    {
                        var args = constructor.GetParameters().Select(p => p.ParameterType.IsValueType ? Activator.CreateInstance(p.ParameterType) : null).ToArray();
                        eventType = ((ESEventBase)constructor.Invoke(args)).event_type;
                        break;
                    }
                    catch (Exception)
                    {
                        // This constructor needs real arguments; try the next.
                    }
                }
                if (eventType != null)
                {
                    yield return eventType;
                }
            }
        }
    }
}
