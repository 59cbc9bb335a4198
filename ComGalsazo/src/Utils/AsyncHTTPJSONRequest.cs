/*
 * Binds the Java AsyncHTTPJSONRequest class. Managed code builds one from a string, an
 * IEventCallback and a JSONObject, then calls Load or ReportError. Java can reach managed
 * overrides of both through the handler getters and n_ methods. The Complete and Error constants
 * mirror the Java fields COMPLETE and ERROR. Load wraps the Java object it gets back as another
 * AsyncHTTPJSONRequest.
 */
using System;
using Android.Runtime;

namespace Com.Galsazo.Utils
{
	// Metadata.xml XPath class reference: path="/api/package[@name='com.galsazo.utils']/class[@name='AsyncHTTPJSONRequest']"
	[global::Android.Runtime.Register ("com/galsazo/utils/AsyncHTTPJSONRequest", DoNotGenerateAcw=true)]
	public class AsyncHTTPJSONRequest : global::Java.Lang.Object {

		[Register ("COMPLETE")]
		public const string Complete = "complete";

		[Register ("ERROR")]
		public const string Error = "error";

		internal static new IntPtr java_class_handle;
		internal static new IntPtr class_ref {
			get {
				// The class handle is resolved once and kept in java_class_handle for the
				// constructor and method ID lookups.
				return JNIEnv.FindClass ("com/galsazo/utils/AsyncHTTPJSONRequest", ref java_class_handle);
			}
		}

		protected override IntPtr ThresholdClass {
			get { return class_ref; }
		}

		protected override global::System.Type ThresholdType {
			get { return typeof (AsyncHTTPJSONRequest); }
		}

		protected AsyncHTTPJSONRequest (IntPtr javaReference, JniHandleOwnership transfer) : base (javaReference, transfer) {}

		static IntPtr id_ctor_Ljava_lang_String_Lcom_galsazo_events_EventCallback_Lorg_json_JSONObject_;
		[Register (".ctor", "(Ljava/lang/String;Lcom/galsazo/events/EventCallback;Lorg/json/JSONObject;)V", "")]
		public unsafe AsyncHTTPJSONRequest (string p0, global::Com.Galsazo.Events.IEventCallback p1, global::Org.Json.JSONObject p2) : base (IntPtr.Zero, JniHandleOwnership.DoNotTransfer)
		{
			// Returns before converting p0 when the Java object already exists, so no local
			// reference is created that would need freeing.
			if (Handle != IntPtr.Zero)
				return;

			// p0 is converted once and freed in both branches below, before either return. p1 and
			// p2 go as their existing Java handles.
			IntPtr native_p0 = JNIEnv.NewString (p0);
			if (GetType () != typeof (AsyncHTTPJSONRequest)) {
				SetHandle (
						JNIEnv.StartCreateInstance (GetType (), "(Ljava/lang/String;Lcom/galsazo/events/EventCallback;Lorg/json/JSONObject;)V", new JValue (native_p0), new JValue (p1), new JValue (p2)),
						JniHandleOwnership.TransferLocalRef);
				JNIEnv.FinishCreateInstance (Handle, "(Ljava/lang/String;Lcom/galsazo/events/EventCallback;Lorg/json/JSONObject;)V", new JValue (native_p0), new JValue (p1), new JValue (p2));
				JNIEnv.DeleteLocalRef (native_p0);
				return;
			}

			// The constructor ID is cached and used only for a plain AsyncHTTPJSONRequest; a
			// subclass goes through its own Java type above.
			if (id_ctor_Ljava_lang_String_Lcom_galsazo_events_EventCallback_Lorg_json_JSONObject_ == IntPtr.Zero)
				id_ctor_Ljava_lang_String_Lcom_galsazo_events_EventCallback_Lorg_json_JSONObject_ = JNIEnv.GetMethodID (class_ref, "<init>", "(Ljava/lang/String;Lcom/galsazo/events/EventCallback;Lorg/json/JSONObject;)V");
			SetHandle (
					JNIEnv.StartCreateInstance (class_ref, id_ctor_Ljava_lang_String_Lcom_galsazo_events_EventCallback_Lorg_json_JSONObject_, new JValue (native_p0), new JValue (p1), new JValue (p2)),
					JniHandleOwnership.TransferLocalRef);
			JNIEnv.FinishCreateInstance (Handle, class_ref, id_ctor_Ljava_lang_String_Lcom_galsazo_events_EventCallback_Lorg_json_JSONObject_, new JValue (native_p0), new JValue (p1), new JValue (p2));
			JNIEnv.DeleteLocalRef (native_p0);
		}

		static Delegate cb_load;
		private static Delegate GetLoadHandler ()
		{
			if (cb_load == null)
				cb_load = JNINativeWrapper.CreateDelegate ((Func<IntPtr, IntPtr, IntPtr>) n_Load);
			return cb_load;
		}

		/// <summary>
		/// Java-to-managed entry for load: the managed result is turned back into a Java local
		/// reference, which Java receives as the return value. A null result becomes a null handle.
		/// </summary>
		private static IntPtr n_Load (IntPtr jnienv, IntPtr native__this)
		{
			global::Com.Galsazo.Utils.AsyncHTTPJSONRequest __this = global::Java.Lang.Object.GetObject<global::Com.Galsazo.Utils.AsyncHTTPJSONRequest> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			return JNIEnv.ToLocalJniHandle (__this.Load ());
		}

		static IntPtr id_load;
		// Metadata.xml XPath method reference: path="/api/package[@name='com.galsazo.utils']/class[@name='AsyncHTTPJSONRequest']/method[@name='load' and count(parameter)=0]"
		[Register ("load", "()Lcom/galsazo/utils/AsyncHTTPJSONRequest;", "GetLoadHandler")]
		public virtual global::Com.Galsazo.Utils.AsyncHTTPJSONRequest Load ()
		{
			if (id_load == IntPtr.Zero)
				id_load = JNIEnv.GetMethodID (class_ref, "load", "()Lcom/galsazo/utils/AsyncHTTPJSONRequest;");
			// The returned Java object arrives as a local reference, and TransferLocalRef lets the
			// wrapper take it over and release it. A subclass calls the Java base load
			// nonvirtually to avoid looping back into its own override.
			if (GetType () == ThresholdType)
				return global::Java.Lang.Object.GetObject<global::Com.Galsazo.Utils.AsyncHTTPJSONRequest> (JNIEnv.CallObjectMethod  (Handle, id_load), JniHandleOwnership.TransferLocalRef);
			else
				return global::Java.Lang.Object.GetObject<global::Com.Galsazo.Utils.AsyncHTTPJSONRequest> (JNIEnv.CallNonvirtualObjectMethod  (Handle, ThresholdClass, JNIEnv.GetMethodID (ThresholdClass, "load", "()Lcom/galsazo/utils/AsyncHTTPJSONRequest;")), JniHandleOwnership.TransferLocalRef);
		}

		static Delegate cb_reportError_I;
		private static Delegate GetReportError_IHandler ()
		{
			if (cb_reportError_I == null)
				cb_reportError_I = JNINativeWrapper.CreateDelegate ((Action<IntPtr, IntPtr, int>) n_ReportError_I);
			return cb_reportError_I;
		}

		/// <summary>
		/// Passes the int straight through, so no conversion or reference cleanup is needed.
		/// </summary>
		private static void n_ReportError_I (IntPtr jnienv, IntPtr native__this, int p0)
		{
			global::Com.Galsazo.Utils.AsyncHTTPJSONRequest __this = global::Java.Lang.Object.GetObject<global::Com.Galsazo.Utils.AsyncHTTPJSONRequest> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			__this.ReportError (p0);
		}

		static IntPtr id_reportError_I;
		// Metadata.xml XPath method reference: path="/api/package[@name='com.galsazo.utils']/class[@name='AsyncHTTPJSONRequest']/method[@name='reportError' and count(parameter)=1 and parameter[1][@type='int']]"
		[Register ("reportError", "(I)V", "GetReportError_IHandler")]
		public virtual void ReportError (int p0)
		{
			if (id_reportError_I == IntPtr.Zero)
				id_reportError_I = JNIEnv.GetMethodID (class_ref, "reportError", "(I)V");
			// Same dispatch rule as Load: virtual for a plain instance, nonvirtual Java base call
			// for a managed subclass.
			if (GetType () == ThresholdType)
				JNIEnv.CallVoidMethod  (Handle, id_reportError_I, new JValue (p0));
			else
				JNIEnv.CallNonvirtualVoidMethod  (Handle, ThresholdClass, JNIEnv.GetMethodID (ThresholdClass, "reportError", "(I)V"), new JValue (p0));
		}

	}
}
