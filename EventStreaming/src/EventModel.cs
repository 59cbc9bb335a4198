/*
 * Wraps the flat key/value dictionary built for one event.
 */
using System.Collections.Generic;

namespace EventStreaming
{
    public class EventModel
    {
        public readonly Dictionary<string, string> Data;

        public EventModel(Dictionary<string, string> data)
        {
            Data = data;
        }
    }
}
