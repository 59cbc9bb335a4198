/*
 * Builds the flat string dictionary for one event by merging configured fields, variable lookups
 * and the event's own values. Callers change the two variable tables under Lock. GetEventModel
 * copies them under that lock and then resolves values from the copies, so getters run outside the
 * lock.
 */
using System;
using System.Collections.Generic;

using EventStreaming.Utils;

namespace EventStreaming
{
    public class EventModelFormatter
    {
        internal readonly Dictionary<string, string> Variables = new Dictionary<string, string>();
        internal readonly Dictionary<string, Func<string>> DynamicVariables = new Dictionary<string, Func<string>>();

        private readonly KeyValueFormatter _kvFormatter = new KeyValueFormatter();
        internal readonly object Lock = new object();

        internal EventModel GetEventModel( ESEventBase e, EventInfo info, EventsConfig config )
        {
            if ( info == null )
                return null;

            Dictionary<string, string> variables;
            Dictionary<string, Func<string>> dynamicVariables;
            lock ( Lock )
            {
                variables = new Dictionary<string, string>( Variables );
                dynamicVariables = new Dictionary<string, Func<string>>( DynamicVariables );
            }

            var eventFields = _kvFormatter.ToKeyValuePairs( e );

            var dict = new Dictionary<string, string>();
            foreach ( var kvp in info.GetAllFields( config ) )
            {
                string value = null;
                // A value such as "#user_id" names a variable. The dynamic getter for "user_id" is
                // tried first, and the static table is used when no getter exists or it returns
                // null. If neither has the key, the field is stored as null.
                if ( kvp.Value.Length > 0 && kvp.Value[ 0 ] == '#' )
                {
                    var variableKey = kvp.Value.Substring( 1 );
                    Func<string> getter;
                    if ( dynamicVariables.TryGetValue( variableKey, out getter ) && getter != null )
                        value = getter();
                    if ( value == null )
                        variables.TryGetValue( variableKey, out value );
                }
                else
                    value = kvp.Value;

                dict[ kvp.Key ] = value;
            }

            // Non-null values taken from the event overwrite configured fields with the same key.
            foreach ( var kvp in eventFields )
                if (kvp.Value != null)
                    dict[ kvp.Key ] = kvp.Value;
            
            dict.Remove( "Percent" );

            // Written last, so these two keys reflect the EventInfo even if a field uses the same
            // name.
            dict[ "event_sub_group" ] = info.SubGroup;
            dict[ "event_group" ] = info.Group;
            return new EventModel( dict );
        }
    }
}
