/*
 * Holds the event configuration: base info, per-type EventInfo entries and group and subgroup
 * tables, with a lookup from an event to its settings.
 */
using System.Collections.Generic;

namespace EventStreaming
{
    public class EventsConfig
    {
        public readonly IDictionary<string, string> BaseInfo;
        public readonly IDictionary<string, EventInfo> Events;
        public readonly IDictionary<string, Group> Groups;
        public readonly IDictionary<string, Group> SubGroups;

        public EventsConfig(IDictionary<string, string> baseInfo, IDictionary<string, EventInfo> events,
            IDictionary<string, Group> groups, IDictionary<string, Group> subGroups)
        {
            this.BaseInfo = baseInfo;
            this.Events = events;
            this.Groups = groups;
            this.SubGroups = subGroups;
        }

        /// <summary>
        /// Returns null for an unknown event_type. A Percent override is written into the shared
        /// EventInfo stored in Events, so it stays in place for later lookups of that type until
        /// another override replaces it.
        /// </summary>
        public EventInfo Get(ESEventBase eb)
        {
            EventInfo e;
            Events.TryGetValue(eb.event_type, out e);
            if (e != null && eb.Percent.HasValue)
            {
                e.Percent = eb.Percent.Value;
            }
            return e;
        }
    }

    public class Group
    {
        public readonly IDictionary<string, string> Fields;
        public readonly int Percent;

        public Group(IDictionary<string, string> fields, int percent)
        {
            this.Fields = fields;
            this.Percent = percent;
        }
    }
}
