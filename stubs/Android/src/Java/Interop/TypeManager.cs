// A plain stand-in of the Android API (no Android runs here): finds the managed type bound to a
// Java class name, through the lookups each binding assembly registers for its packages.
using System;
using System.Collections.Generic;

namespace Java.Interop
{
    public static class TypeManager
    {
        private static readonly List<KeyValuePair<string, Converter<string, Type>>> Lookups = new List<KeyValuePair<string, Converter<string, Type>>>();

        public static void RegisterPackages(string[] packages, Converter<string, Type>[] lookups)
        {
            lock (Lookups)
            {
                for (int i = 0; i < packages.Length; i++)
                {
                    Lookups.Add(new KeyValuePair<string, Converter<string, Type>>(packages[i], lookups[i]));
                }
            }
        }

        /// <summary>
        /// Mappings are "java/name:Managed.Name" entries; null when none is for javaType.
        /// </summary>
        public static string LookupTypeMapping(string[] mappings, string javaType)
        {
            foreach (var mapping in mappings)
            {
                int colon = mapping.IndexOf(':');
                if (colon > 0 && string.CompareOrdinal(mapping, 0, javaType, 0, colon) == 0 && javaType.Length == colon)
                {
                    return mapping.Substring(colon + 1);
                }
            }
            return null;
        }
    }
}
