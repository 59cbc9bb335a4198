/*
 * Exposes the Java class com/galmeria/initFunction to .NET so that managed code can create it and
 * run its call method, and so that Java can reach managed overrides of call. The constructor and
 * Call both get the Java class lazily through class_ref. The constructor ID and the call method ID
 * are cached in static fields after their first lookup. Calls coming from Java go through the
 * registered handler delegate, which wraps the raw JNI handles and dispatches to Call.
 */
using System;
using Android.Runtime;

// Metadata.xml XPath class reference: path="/api/package[@name='com.galmeria']/class[@name='initFunction']"
namespace Com.Galmeria
{
	/// <java-name>
	/// com/galmeria/initFunction
	/// </java-name>
	[global::Android.Runtime.Register ("com/galmeria/initFunction", DoNotGenerateAcw=true)]
	public class InitFunction : global::Java.Lang.Object, global::Com.Adobe.Fre.IFREFunction {
		internal static IntPtr java_class_handle;
		internal static IntPtr class_ref {
			get {
				// FindClass stores the class reference in java_class_handle through the ref
				// parameter, so later reads reuse it instead of searching again.
				return JNIEnv.FindClass ("com/galmeria/initFunction", ref java_class_handle);
			}
		}

		protected override IntPtr ThresholdClass {
			get { return class_ref; }
		}

		protected override global::System.Type ThresholdType {
			get { return typeof (InitFunction); }
		}

		protected InitFunction (IntPtr javaReference, JniHandleOwnership transfer) : base (javaReference, transfer) {}

		static IntPtr id_ctor;
		// Metadata.xml XPath constructor reference: path="/api/package[@name='com.galmeria']/class[@name='initFunction']/constructor[@name='initFunction' and count(parameter)=0]"
		[Register (".ctor", "()V", "")]
		public unsafe InitFunction () : base (IntPtr.Zero, JniHandleOwnership.DoNotTransfer)
		{
			// A non-zero handle means a Java peer is already attached, so creating another one
			// would leave a second, unused Java instance.
			if (Handle != IntPtr.Zero)
				return;

			try {
				// A managed subclass needs a Java peer of its own generated type, so it is created
				// from the runtime type and signature instead of from this class's constructor ID.
				if (GetType () != typeof (InitFunction)) {
					SetHandle (
						JNIEnv.StartCreateInstance (GetType (), "()V"),
						JniHandleOwnership.TransferLocalRef);
					JNIEnv.FinishCreateInstance (Handle, "()V");
					return;
				}

				if (id_ctor == IntPtr.Zero)
					id_ctor = JNIEnv.GetMethodID (class_ref, "<init>", "()V");
				SetHandle (
						JNIEnv.StartCreateInstance (class_ref, id_ctor),
						JniHandleOwnership.TransferLocalRef);
				JNIEnv.FinishCreateInstance (Handle, class_ref, id_ctor);
			} finally {
			}
		}

		static Delegate cb_call_Lcom_adobe_fre_FREContext_arrayLcom_adobe_fre_FREObject_;
#pragma warning disable 0169
		static Delegate GetCall_Lcom_adobe_fre_FREContext_arrayLcom_adobe_fre_FREObject_Handler ()
		{
			// The delegate is built once and reused for every Java-to-managed call of call.
			if (cb_call_Lcom_adobe_fre_FREContext_arrayLcom_adobe_fre_FREObject_ == null)
				cb_call_Lcom_adobe_fre_FREContext_arrayLcom_adobe_fre_FREObject_ = JNINativeWrapper.CreateDelegate ((Func<IntPtr, IntPtr, IntPtr, IntPtr, IntPtr>) n_Call_Lcom_adobe_fre_FREContext_arrayLcom_adobe_fre_FREObject_);
			return cb_call_Lcom_adobe_fre_FREContext_arrayLcom_adobe_fre_FREObject_;
		}

		static IntPtr n_Call_Lcom_adobe_fre_FREContext_arrayLcom_adobe_fre_FREObject_ (IntPtr jnienv, IntPtr native__this, IntPtr native_p0, IntPtr native_p1)
		{
			// The references are wrapped with DoNotTransfer because the Java caller still owns
			// them for the length of the call.
			global::Com.Galmeria.InitFunction __this = global::Java.Lang.Object.GetObject<global::Com.Galmeria.InitFunction> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			global::Com.Adobe.Fre.FREContext p0 = global::Java.Lang.Object.GetObject<global::Com.Adobe.Fre.FREContext> (native_p0, JniHandleOwnership.DoNotTransfer);
			global::Com.Adobe.Fre.FREObject[] p1 = (global::Com.Adobe.Fre.FREObject[]) JNIEnv.GetArray (native_p1, JniHandleOwnership.DoNotTransfer, typeof (global::Com.Adobe.Fre.FREObject));
			IntPtr __ret = JNIEnv.ToLocalJniHandle (__this.Call (p0, p1));
			// Copies the elements back into the Java array so that any elements Call replaced in
			// p1 are visible to the Java caller.
			if (p1 != null)
				JNIEnv.CopyArray (p1, native_p1);
			return __ret;
		}
#pragma warning restore 0169

		static IntPtr id_call_Lcom_adobe_fre_FREContext_arrayLcom_adobe_fre_FREObject_;
		// Metadata.xml XPath method reference: path="/api/package[@name='com.galmeria']/class[@name='initFunction']/method[@name='call' and count(parameter)=2 and parameter[1][@type='com.adobe.fre.FREContext'] and parameter[2][@type='com.adobe.fre.FREObject[]']]"
		[Register ("call", "(Lcom/adobe/fre/FREContext;[Lcom/adobe/fre/FREObject;)Lcom/adobe/fre/FREObject;", "GetCall_Lcom_adobe_fre_FREContext_arrayLcom_adobe_fre_FREObject_Handler")]
		public virtual unsafe global::Com.Adobe.Fre.FREObject Call (global::Com.Adobe.Fre.FREContext p0, global::Com.Adobe.Fre.FREObject[] p1)
		{
			if (id_call_Lcom_adobe_fre_FREContext_arrayLcom_adobe_fre_FREObject_ == IntPtr.Zero)
				id_call_Lcom_adobe_fre_FREContext_arrayLcom_adobe_fre_FREObject_ = JNIEnv.GetMethodID (class_ref, "call", "(Lcom/adobe/fre/FREContext;[Lcom/adobe/fre/FREObject;)Lcom/adobe/fre/FREObject;");
			// The managed array becomes a Java array here, and the finally block below frees it.
			IntPtr native_p1 = JNIEnv.NewArray (p1);
			try {
				global::Com.Adobe.Fre.FREObject __ret;
				JValue* __args = stackalloc JValue [2];
				__args [0] = new JValue (p0);
				__args [1] = new JValue (native_p1);
				// A plain virtual call is used only on an exact instance. For a subclass, a
				// nonvirtual call to this class's method is made, because a virtual call would
				// re-enter the managed override and recurse.
				if (GetType () == ThresholdType)
					__ret = global::Java.Lang.Object.GetObject<global::Com.Adobe.Fre.FREObject> (JNIEnv.CallObjectMethod  (Handle, id_call_Lcom_adobe_fre_FREContext_arrayLcom_adobe_fre_FREObject_, __args), JniHandleOwnership.TransferLocalRef);
				else
					__ret = global::Java.Lang.Object.GetObject<global::Com.Adobe.Fre.FREObject> (JNIEnv.CallNonvirtualObjectMethod (Handle, ThresholdClass, JNIEnv.GetMethodID (ThresholdClass, "call", "(Lcom/adobe/fre/FREContext;[Lcom/adobe/fre/FREObject;)Lcom/adobe/fre/FREObject;"), __args), JniHandleOwnership.TransferLocalRef);
				return __ret;
			} finally {
				// Java-side changes to the elements are copied into p1 before the local reference
				// is released. For a null p1, nothing is copied or deleted.
				if (p1 != null) {
					JNIEnv.CopyArray (native_p1, (global::System.Array) p1);
					JNIEnv.DeleteLocalRef (native_p1);
				}
			}
		}

	}
}
