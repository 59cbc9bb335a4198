using System;
using Android.Runtime;
using System.Collections.Generic;
using Java.Interop;
using System.Collections;
using Android.OS;


namespace Java.Interop {
	/// <summary>
	/// Maps Java class names under the com/galmeria package to managed types so the runtime can
	/// create the matching .NET wrapper when a Java object of that class crosses into managed code.
	/// </summary>
	class __TypeRegistrations {
		static string[] package_com_galmeria_mappings;
		/// <summary>
		/// Registers one lookup delegate per package prefix; the array of prefixes and the array of
		/// converters are matched by index, so both must hold the same number of entries in the
		/// same order.
		/// </summary>
		public static void RegisterPackages ()
		{
			// Prefixes use slash-separated JNI form, not dotted Java names, because the runtime
			// matches against JNI class names.
			string[] p0 = new string[] {"com/galmeria"};
			// The single converter here is only consulted for classes under "com/galmeria"; a class
			// in another package falls through to other registrations or to the default type
			// lookup.
			global::Java.Interop.TypeManager.RegisterPackages (p0, new global::System.Converter <string, Type> [1] {lookup_com_galmeria_package});
		}

		/// <summary>
		/// Returns null both when the Java name has no entry in the table and when the mapped
		/// managed name fails to resolve, so callers cannot tell the two cases apart.
		/// </summary>
		static Type Lookup (string[] mappings, string javaType)
		{
			// The mapping entries are "javaName:ManagedTypeName" pairs; this returns the part
			// after the colon for an exact match of the Java name, or null when no entry matches.
			string type = global::Java.Interop.TypeManager.LookupTypeMapping (mappings, javaType);
			// A null result lets the runtime go on to its other lookup paths instead of failing
			// the conversion.
			if (type == null)
				return null;
			// Type.GetType with a name that is not assembly-qualified searches only the calling
			// assembly and mscorlib, so the mapped type must live in this assembly; otherwise it
			// returns null.
			return Type.GetType (type);
		}

		/// <summary>
		/// Called by the runtime with a JNI class name such as "com/galmeria/Galmeria"; the parameter
		/// is the Java name, not a managed one.
		/// </summary>
		static Type lookup_com_galmeria_package (string klass)
		{
			// The table is built lazily on first lookup, so no array is allocated unless a class
			// from this package is actually resolved. The null check is not guarded by a lock, but
			// two racing threads would only build identical arrays, and the last assignment wins.
			if (package_com_galmeria_mappings == null) {
				// Only com/galmeria/Galmeria is mapped here; other classes in the package return
				// null from Lookup and are left to the runtime's default resolution. A new bound
				// class under this package needs its own "javaName:ManagedTypeName" entry in this
				// array, with the managed name spelled with its full namespace.
				package_com_galmeria_mappings = new string [] {
					"com/galmeria/Galmeria:Com.Galmeria.GalmeriaService",
				};
			}
			// Lookup is given the whole table on each call, so adding entries here needs no change
			// to Lookup itself.
			return Lookup (package_com_galmeria_mappings, klass);
		}
	}
}
namespace Com.Adobe.Fre {

	// Metadata.xml XPath interface reference: path="/api/package[@name='com.adobe.fre']/interface[@name='FREExtension']"
	[global::Android.Runtime.Register ("com/adobe/fre/FREExtension", "", "Com.Adobe.Fre.IFREExtensionInvoker")]
	public interface IFREExtension : IJavaObject, IDisposable {

		// Metadata.xml XPath method reference: path="/api/package[@name='com.adobe.fre']/interface[@name='FREExtension']/method[@name='createContext' and count(parameter)=1 and parameter[1][@type='java.lang.String']]"
		[Register ("createContext", "(Ljava/lang/String;)Lcom/adobe/fre/FREContext;", "GetCreateContext_Ljava_lang_String_Handler:Com.Adobe.Fre.IFREExtensionInvoker, Android.Galmeria")]
		FREContext CreateContext (string p0);

		// Metadata.xml XPath method reference: path="/api/package[@name='com.adobe.fre']/interface[@name='FREExtension']/method[@name='dispose' and count(parameter)=0]"
		[Register ("dispose", "()V", "GetDisposeHandler:Com.Adobe.Fre.IFREExtensionInvoker, Android.Galmeria")]
		void Dispose ();

		// Metadata.xml XPath method reference: path="/api/package[@name='com.adobe.fre']/interface[@name='FREExtension']/method[@name='initialize' and count(parameter)=0]"
		[Register ("initialize", "()V", "GetInitializeHandler:Com.Adobe.Fre.IFREExtensionInvoker, Android.Galmeria")]
		void Initialize ();

	}

	// Metadata.xml XPath interface reference: path="/api/package[@name='com.adobe.fre']/interface[@name='FREFunction']"
	[global::Android.Runtime.Register ("com/adobe/fre/FREFunction", "", "Com.Adobe.Fre.IFREFunctionInvoker")]
	public interface IFREFunction : IJavaObject, IDisposable {

		// Metadata.xml XPath method reference: path="/api/package[@name='com.adobe.fre']/interface[@name='FREFunction']/method[@name='call' and count(parameter)=2 and parameter[1][@type='com.adobe.fre.FREContext'] and parameter[2][@type='com.adobe.fre.FREObject[]']]"
		[Register ("call", "(Lcom/adobe/fre/FREContext;[Lcom/adobe/fre/FREObject;)Lcom/adobe/fre/FREObject;", "GetCall_Lcom_adobe_fre_FREContext_arrayLcom_adobe_fre_FREObject_Handler:Com.Adobe.Fre.IFREFunctionInvoker, Android.Galmeria")]
		FREObject Call (FREContext p0, FREObject[] p1);

	}

}

namespace Com.Galmeria {

	// Metadata.xml XPath interface reference: path="/api/package[@name='com.galmeria']/interface[@name='GalmeriaCustomActionsObserver']"
	[global::Android.Runtime.Register ("com/galmeria/GalmeriaCustomActionsObserver", "", "Com.Galmeria.IGalmeriaCustomActionsObserverInvoker")]
	public interface IGalmeriaCustomActionsObserver : IJavaObject, IDisposable {

		// Metadata.xml XPath method reference: path="/api/package[@name='com.galmeria']/interface[@name='GalmeriaCustomActionsObserver']/method[@name='onButton1Pressed' and count(parameter)=1 and parameter[1][@type='android.os.Bundle']]"
		[Register ("onButton1Pressed", "(Landroid/os/Bundle;)V", "GetOnButton1Pressed_Landroid_os_Bundle_Handler:Com.Galmeria.IGalmeriaCustomActionsObserverInvoker, Android.Galmeria")]
		void OnButton1Pressed (global::Android.OS.Bundle p0);

		// Metadata.xml XPath method reference: path="/api/package[@name='com.galmeria']/interface[@name='GalmeriaCustomActionsObserver']/method[@name='onButton2Pressed' and count(parameter)=1 and parameter[1][@type='android.os.Bundle']]"
		[Register ("onButton2Pressed", "(Landroid/os/Bundle;)V", "GetOnButton2Pressed_Landroid_os_Bundle_Handler:Com.Galmeria.IGalmeriaCustomActionsObserverInvoker, Android.Galmeria")]
		void OnButton2Pressed (global::Android.OS.Bundle p0);

		// Metadata.xml XPath method reference: path="/api/package[@name='com.galmeria']/interface[@name='GalmeriaCustomActionsObserver']/method[@name='onButton3Pressed' and count(parameter)=1 and parameter[1][@type='android.os.Bundle']]"
		[Register ("onButton3Pressed", "(Landroid/os/Bundle;)V", "GetOnButton3Pressed_Landroid_os_Bundle_Handler:Com.Galmeria.IGalmeriaCustomActionsObserverInvoker, Android.Galmeria")]
		void OnButton3Pressed (global::Android.OS.Bundle p0);

	}

	// Metadata.xml XPath interface reference: path="/api/package[@name='com.galmeria']/interface[@name='GalmeriaObserver']"
	[global::Android.Runtime.Register ("com/galmeria/GalmeriaObserver", "", "Com.Galmeria.IGalmeriaObserverInvoker")]
	public interface IGalmeriaObserver : IJavaObject, IDisposable {

		// Metadata.xml XPath method reference: path="/api/package[@name='com.galmeria']/interface[@name='GalmeriaObserver']/method[@name='onGeoRegistrationFailure' and count(parameter)=0]"
		[Register ("onGeoRegistrationFailure", "()V", "GetOnGeoRegistrationFailureHandler:Com.Galmeria.IGalmeriaObserverInvoker, Android.Galmeria")]
		void OnGeoRegistrationFailure ();

		// Metadata.xml XPath method reference: path="/api/package[@name='com.galmeria']/interface[@name='GalmeriaObserver']/method[@name='onMessagesUpdateCompleted' and count(parameter)=0]"
		[Register ("onMessagesUpdateCompleted", "()V", "GetOnMessagesUpdateCompletedHandler:Com.Galmeria.IGalmeriaObserverInvoker, Android.Galmeria")]
		void OnMessagesUpdateCompleted ();

		// Metadata.xml XPath method reference: path="/api/package[@name='com.galmeria']/interface[@name='GalmeriaObserver']/method[@name='onRegistrationCompleted' and count(parameter)=0]"
		[Register ("onRegistrationCompleted", "()V", "GetOnRegistrationCompletedHandler:Com.Galmeria.IGalmeriaObserverInvoker, Android.Galmeria")]
		void OnRegistrationCompleted ();

		// Metadata.xml XPath method reference: path="/api/package[@name='com.galmeria']/interface[@name='GalmeriaObserver']/method[@name='onRegistrationFailure' and count(parameter)=0]"
		[Register ("onRegistrationFailure", "()V", "GetOnRegistrationFailureHandler:Com.Galmeria.IGalmeriaObserverInvoker, Android.Galmeria")]
		void OnRegistrationFailure ();

	}

}

namespace Com.Galmeria.Asyncs.Alias {

	// Metadata.xml XPath interface reference: path="/api/package[@name='com.galmeria.asyncs.alias']/interface[@name='DeviceAliasCallback']"
	[global::Android.Runtime.Register ("com/galmeria/asyncs/alias/DeviceAliasCallback", "", "Com.Galmeria.Asyncs.Alias.IDeviceAliasCallbackInvoker")]
	public interface IDeviceAliasCallback : IJavaObject, IDisposable {

		// Metadata.xml XPath method reference: path="/api/package[@name='com.galmeria.asyncs.alias']/interface[@name='DeviceAliasCallback']/method[@name='ClearAliasCacheCallback' and count(parameter)=1 and parameter[1][@type='java.lang.Boolean']]"
		[Register ("ClearAliasCacheCallback", "(Ljava/lang/Boolean;)V", "GetClearAliasCacheCallback_Ljava_lang_Boolean_Handler:Com.Galmeria.Asyncs.Alias.IDeviceAliasCallbackInvoker, Android.Galmeria")]
		void ClearAliasCacheCallback (global::Java.Lang.Boolean p0);

		// Metadata.xml XPath method reference: path="/api/package[@name='com.galmeria.asyncs.alias']/interface[@name='DeviceAliasCallback']/method[@name='GetAliasCallback' and count(parameter)=1 and parameter[1][@type='java.lang.String']]"
		[Register ("GetAliasCallback", "(Ljava/lang/String;)V", "GetGetAliasCallback_Ljava_lang_String_Handler:Com.Galmeria.Asyncs.Alias.IDeviceAliasCallbackInvoker, Android.Galmeria")]
		void GetAliasCallback (string p0);

		// Metadata.xml XPath method reference: path="/api/package[@name='com.galmeria.asyncs.alias']/interface[@name='DeviceAliasCallback']/method[@name='RemoveAliasCallback' and count(parameter)=1 and parameter[1][@type='java.lang.Boolean']]"
		[Register ("RemoveAliasCallback", "(Ljava/lang/Boolean;)V", "GetRemoveAliasCallback_Ljava_lang_Boolean_Handler:Com.Galmeria.Asyncs.Alias.IDeviceAliasCallbackInvoker, Android.Galmeria")]
		void RemoveAliasCallback (global::Java.Lang.Boolean p0);

		// Metadata.xml XPath method reference: path="/api/package[@name='com.galmeria.asyncs.alias']/interface[@name='DeviceAliasCallback']/method[@name='SetAliasCallback' and count(parameter)=1 and parameter[1][@type='java.lang.Boolean']]"
		[Register ("SetAliasCallback", "(Ljava/lang/Boolean;)V", "GetSetAliasCallback_Ljava_lang_Boolean_Handler:Com.Galmeria.Asyncs.Alias.IDeviceAliasCallbackInvoker, Android.Galmeria")]
		void SetAliasCallback (global::Java.Lang.Boolean p0);

	}

}

namespace Com.Galmeria.Asyncs.Customfields {

	// Metadata.xml XPath interface reference: path="/api/package[@name='com.galmeria.asyncs.customfields']/interface[@name='CustomFieldsCallback']"
	[global::Android.Runtime.Register ("com/galmeria/asyncs/customfields/CustomFieldsCallback", "", "Com.Galmeria.Asyncs.Customfields.ICustomFieldsCallbackInvoker")]
	public interface ICustomFieldsCallback : IJavaObject, IDisposable {

		// Metadata.xml XPath method reference: path="/api/package[@name='com.galmeria.asyncs.customfields']/interface[@name='CustomFieldsCallback']/method[@name='GetCustomFielsCallback' and count(parameter)=1 and parameter[1][@type='java.util.ArrayList&lt;java.lang.String&gt;']]"
		[Register ("GetCustomFielsCallback", "(Ljava/util/ArrayList;)V", "GetGetCustomFielsCallback_Ljava_util_ArrayList_Handler:Com.Galmeria.Asyncs.Customfields.ICustomFieldsCallbackInvoker, Android.Galmeria")]
		void GetCustomFielsCallback (System.Collections.Generic.IList<string> p0);

		// Metadata.xml XPath method reference: path="/api/package[@name='com.galmeria.asyncs.customfields']/interface[@name='CustomFieldsCallback']/method[@name='SetCustomFieldCallback' and count(parameter)=1 and parameter[1][@type='boolean']]"
		[Register ("SetCustomFieldCallback", "(Z)V", "GetSetCustomFieldCallback_ZHandler:Com.Galmeria.Asyncs.Customfields.ICustomFieldsCallbackInvoker, Android.Galmeria")]
		void SetCustomFieldCallback (bool p0);

	}

}

namespace Com.Galmeria.Asyncs.Optout {

	// Metadata.xml XPath interface reference: path="/api/package[@name='com.galmeria.asyncs.optout']/interface[@name='OptOutCallback']"
	[global::Android.Runtime.Register ("com/galmeria/asyncs/optout/OptOutCallback", "", "Com.Galmeria.Asyncs.Optout.IOptOutCallbackInvoker")]
	public interface IOptOutCallback : IJavaObject, IDisposable {

		// Metadata.xml XPath method reference: path="/api/package[@name='com.galmeria.asyncs.optout']/interface[@name='OptOutCallback']/method[@name='GetOptOutResult' and count(parameter)=2 and parameter[1][@type='java.lang.String'] and parameter[2][@type='java.lang.Boolean']]"
		[Register ("GetOptOutResult", "(Ljava/lang/String;Ljava/lang/Boolean;)V", "GetGetOptOutResult_Ljava_lang_String_Ljava_lang_Boolean_Handler:Com.Galmeria.Asyncs.Optout.IOptOutCallbackInvoker, Android.Galmeria")]
		void GetOptOutResult (string p0, global::Java.Lang.Boolean p1);

	}

}

namespace Com.Galmeria.Asyncs.Tags {

	// Metadata.xml XPath interface reference: path="/api/package[@name='com.galmeria.asyncs.tags']/interface[@name='DeviceTagsCallback']"
	[global::Android.Runtime.Register ("com/galmeria/asyncs/tags/DeviceTagsCallback", "", "Com.Galmeria.Asyncs.Tags.IDeviceTagsCallbackInvoker")]
	public interface IDeviceTagsCallback : IJavaObject, IDisposable {

		// Metadata.xml XPath method reference: path="/api/package[@name='com.galmeria.asyncs.tags']/interface[@name='DeviceTagsCallback']/method[@name='ClearTagsCacheCallback' and count(parameter)=1 and parameter[1][@type='boolean']]"
		[Register ("ClearTagsCacheCallback", "(Z)V", "GetClearTagsCacheCallback_ZHandler:Com.Galmeria.Asyncs.Tags.IDeviceTagsCallbackInvoker, Android.Galmeria")]
		void ClearTagsCacheCallback (bool p0);

		// Metadata.xml XPath method reference: path="/api/package[@name='com.galmeria.asyncs.tags']/interface[@name='DeviceTagsCallback']/method[@name='GetAppTagsCallback' and count(parameter)=1 and parameter[1][@type='java.util.ArrayList&lt;java.lang.String&gt;']]"
		[Register ("GetAppTagsCallback", "(Ljava/util/ArrayList;)V", "GetGetAppTagsCallback_Ljava_util_ArrayList_Handler:Com.Galmeria.Asyncs.Tags.IDeviceTagsCallbackInvoker, Android.Galmeria")]
		void GetAppTagsCallback (System.Collections.Generic.IList<string> p0);

		// Metadata.xml XPath method reference: path="/api/package[@name='com.galmeria.asyncs.tags']/interface[@name='DeviceTagsCallback']/method[@name='GetDeviceTagsCallback' and count(parameter)=1 and parameter[1][@type='java.util.ArrayList&lt;java.lang.String&gt;']]"
		[Register ("GetDeviceTagsCallback", "(Ljava/util/ArrayList;)V", "GetGetDeviceTagsCallback_Ljava_util_ArrayList_Handler:Com.Galmeria.Asyncs.Tags.IDeviceTagsCallbackInvoker, Android.Galmeria")]
		void GetDeviceTagsCallback (System.Collections.Generic.IList<string> p0);

		// Metadata.xml XPath method reference: path="/api/package[@name='com.galmeria.asyncs.tags']/interface[@name='DeviceTagsCallback']/method[@name='RemoveDeviceTagsCallback' and count(parameter)=1 and parameter[1][@type='boolean']]"
		[Register ("RemoveDeviceTagsCallback", "(Z)V", "GetRemoveDeviceTagsCallback_ZHandler:Com.Galmeria.Asyncs.Tags.IDeviceTagsCallbackInvoker, Android.Galmeria")]
		void RemoveDeviceTagsCallback (bool p0);

		// Metadata.xml XPath method reference: path="/api/package[@name='com.galmeria.asyncs.tags']/interface[@name='DeviceTagsCallback']/method[@name='SetDeviceTagsCallback' and count(parameter)=1 and parameter[1][@type='boolean']]"
		[Register ("SetDeviceTagsCallback", "(Z)V", "GetSetDeviceTagsCallback_ZHandler:Com.Galmeria.Asyncs.Tags.IDeviceTagsCallbackInvoker, Android.Galmeria")]
		void SetDeviceTagsCallback (bool p0);

	}

}

namespace Com.Galmeria.Listeners {

	// Metadata.xml XPath interface reference: path="/api/package[@name='com.galmeria.listeners']/interface[@name='OnTaskCompleted']"
	[global::Android.Runtime.Register ("com/galmeria/listeners/OnTaskCompleted", "", "Com.Galmeria.Listeners.IOnTaskCompletedInvoker")]
	public interface IOnTaskCompleted : IJavaObject, IDisposable {

		// Metadata.xml XPath method reference: path="/api/package[@name='com.galmeria.listeners']/interface[@name='OnTaskCompleted']/method[@name='onTaskCompleted' and count(parameter)=0]"
		[Register ("onTaskCompleted", "()V", "GetOnTaskCompletedHandler:Com.Galmeria.Listeners.IOnTaskCompletedInvoker, Android.Galmeria")]
		void OnTaskCompleted ();

	}

}
