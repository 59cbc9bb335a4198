using System;
using System.Collections.Generic;
using System.Globalization;
using EventStreaming.DTO;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace EventStreaming
{
    /// <summary>
    /// Reads the streaming config (LogConfig JSON). An entry of "events" with an "event_type" is
    /// an event; an entry without one defines the group named by its "event_sub_group" (or else
    /// its "event_group"). The other keys of an entry are its fields.
    /// </summary>
    public class EventConfigParser
    {
        private const string EventTypeKey = "event_type";
        private const string GroupKey = "event_group";
        private const string SubGroupKey = "event_sub_group";
        private const string PercentKey = "percent";
        private const string UrlKey = "url";
        private const string UserIdRangeKey = "user_id_range";

        private static readonly HashSet<string> ReservedKeys = new HashSet<string>
        {
            EventTypeKey, GroupKey, SubGroupKey, PercentKey, UrlKey, UserIdRangeKey
        };

        /// <summary>
        /// Returns null when the text holds no events list.
        /// </summary>
        public EventsConfig Parse( string json )
        {
            var dto = JsonConvert.DeserializeObject<LogConfig<Dictionary<string, object>>>( json );
            if ( dto == null || dto.events == null )
                return null;

            var baseInfo = ToFields( dto.base_info );
            var events = new Dictionary<string, EventInfo>();
            var groups = new Dictionary<string, Group>();
            var subGroups = new Dictionary<string, Group>();

            foreach ( var entry in dto.events )
            {
                if ( entry == null )
                    continue;

                var eventType = GetString( entry, EventTypeKey );
                var group = GetString( entry, GroupKey );
                var subGroup = GetString( entry, SubGroupKey );
                var percent = GetString( entry, PercentKey );

                if ( eventType == null )
                {
                    // A group multiplies the percent of its events; without a percent it adds
                    // nothing.
                    var g = new Group( ToFields( entry ), percent != null ? int.Parse( percent, CultureInfo.InvariantCulture ) : 1 );
                    if ( subGroup != null )
                        subGroups[ subGroup ] = g;
                    else if ( group != null )
                        groups[ group ] = g;
                    continue;
                }

                // Groups are looked up by name, so an event without one gets an empty name.
                var info = new EventInfo( eventType, group ?? string.Empty, subGroup ?? string.Empty );
                info.Fields = ToFields( entry );
                info.Percent = percent != null ? int.Parse( percent, CultureInfo.InvariantCulture ) : dto.base_percent;
                info.Url = GetString( entry, UrlKey ) ?? dto.base_url;

                object range;
                if ( entry.TryGetValue( UserIdRangeKey, out range ) && range is JObject )
                    info.UserIdRange = ( (JObject)range ).ToObject<EventInfo.Range>();

                events[ eventType ] = info;
            }

            return new EventsConfig( baseInfo, events, groups, subGroups );
        }

        private static string GetString( IDictionary<string, object> entry, string key )
        {
            object value;
            if ( !entry.TryGetValue( key, out value ) || value == null )
                return null;
            return Convert.ToString( value, CultureInfo.InvariantCulture );
        }

        private static IDictionary<string, string> ToFields( IDictionary<string, object> entry )
        {
            var fields = new Dictionary<string, string>();
            if ( entry == null )
                return fields;

            // Null values are skipped: the formatter reads every field value as text.
            foreach ( var kvp in entry )
                if ( kvp.Value != null && !ReservedKeys.Contains( kvp.Key ) )
                    fields[ kvp.Key ] = Convert.ToString( kvp.Value, CultureInfo.InvariantCulture );
            return fields;
        }
    }
}
