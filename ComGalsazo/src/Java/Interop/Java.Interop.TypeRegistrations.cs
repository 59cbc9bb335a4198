/*
 * Registers an empty list of package-to-type mappings with TypeManager; Lookup turns a Java type
 * name into a managed Type, or null when nothing maps it.
 */
using System;
using Android.Runtime;

namespace Java.Interop {
	class __TypeRegistrations {

		public static void RegisterPackages ()
		{
			TypeManager.RegisterPackages (
				new string[]{ /* empty package mappings list */ },
				new System.Converter <string, Type> [] {
				}
			);
		}

		static Type Lookup (string[] mappings, string javaType)
		{
			var type = TypeManager.LookupTypeMapping (mappings, javaType);
			return type == null ? null : System.Type.GetType (type);
		}
	}
}
