/*
 * Reflects over an object's runtime type and yields one name/text pair per public instance field,
 * then one per readable non-indexed property, formatted independently of culture.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;

namespace EventStreaming.Utils
{
    /// <summary>
    /// Turns an object's public instance fields and readable properties into name/text pairs.
    /// A null value stays null.
    /// </summary>
    public class KeyValueFormatter
    {
        public IEnumerable<KeyValuePair<string, string>> ToKeyValuePairs( object obj )
        {
            // The method runs lazily, so a null obj throws only when the result is first
            // enumerated, not at the call.
            var type = obj.GetType();
            foreach ( var field in type.GetFields( BindingFlags.Public | BindingFlags.Instance ) )
                yield return new KeyValuePair<string, string>( field.Name, Format( field.GetValue( obj ) ) );

            // Indexers are skipped, since reading them needs index arguments.
            foreach ( var property in type.GetProperties( BindingFlags.Public | BindingFlags.Instance ) )
                if ( property.CanRead && property.GetIndexParameters().Length == 0 )
                    yield return new KeyValuePair<string, string>( property.Name, Format( property.GetValue( obj ) ) );
        }

        private static string Format( object value )
        {
            if ( value == null )
                return null;
            // Invariant culture keeps output the same on every machine: 1.5 becomes "1.5", never
            // "1,5".
            return Convert.ToString( value, CultureInfo.InvariantCulture );
        }
    }
}
