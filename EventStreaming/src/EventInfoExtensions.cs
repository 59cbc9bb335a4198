/*
 * Combines an event's own settings with those of the group and subgroup it names in a config. One
 * method multiplies their percents together, and two yield every field pair from the event, group,
 * subgroup and the config's BaseInfo, in opposite orders. A group or subgroup name not found in
 * the config is skipped, and a null BaseInfo adds nothing.
 */
using System.Collections.Generic;

namespace EventStreaming
{
    public static class EventInfoExtensions
    {
        /// <summary>
        /// Starts from the event's percent and multiplies in the group's and subgroup's percents
        /// when found, e.g. 50 with a group of 2 and no subgroup gives 100.
        /// </summary>
        public static int GetPercent( this EventInfo @this, EventsConfig cfg )
        {
            var percent = @this.Percent;

            Group group;
            if ( cfg.Groups.TryGetValue( @this.Group, out group ) )
                percent *= group.Percent;

            Group subGroup;
            if ( cfg.SubGroups.TryGetValue( @this.SubGroup, out subGroup ) )
                percent *= subGroup.Percent;

            return percent;
        }

        /// <summary>
        /// Duplicate keys are yielded again, so a consumer that stores pairs last-write-wins lets
        /// BaseInfo override subgroup, subgroup override group, and group override the event's own
        /// fields.
        /// </summary>
        public static IEnumerable<KeyValuePair<string, string>> GetAllFields( this EventInfo @this, EventsConfig cfg )
        {
            foreach ( var kvp in @this.Fields )
                yield return kvp;

            Group group;
            if ( cfg.Groups.TryGetValue( @this.Group, out group ) )
                foreach ( var kvp in group.Fields )
                    yield return kvp;

            Group subGroup;
            if ( cfg.SubGroups.TryGetValue( @this.SubGroup, out subGroup ) )
                foreach ( var kvp in subGroup.Fields )
                    yield return kvp;

            if ( cfg.BaseInfo != null )
                foreach ( var kvp in cfg.BaseInfo )
                    yield return kvp;
        }

        /// <summary>
        /// Reverse of GetAllFields, so under last-write-wins the event's own fields take
        /// precedence.
        /// </summary>
        public static IEnumerable<KeyValuePair<string, string>> GetAllFieldsInverted( this EventInfo @this, EventsConfig cfg )
        {
            if ( cfg.BaseInfo != null )
                foreach ( var kvp in cfg.BaseInfo )
                    yield return kvp;

            Group subGroup;
            if ( cfg.SubGroups.TryGetValue( @this.SubGroup, out subGroup ) )
                foreach ( var kvp in subGroup.Fields )
                    yield return kvp;

            Group group;
            if ( cfg.Groups.TryGetValue( @this.Group, out group ) )
                foreach ( var kvp in group.Fields )
                    yield return kvp;

            foreach ( var kvp in @this.Fields )
                yield return kvp;
        }
    }
}
