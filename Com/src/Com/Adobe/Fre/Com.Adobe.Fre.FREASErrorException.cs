/*
 * Wraps a Java exception class that carries an FREObject, so managed code can create the exception
 * and read that object through JNI. Construction either keeps a handle that is already bound or
 * allocates the Java object before its constructor runs. The ThrownException getter calls Java
 * through a method ID cached in a static field. ThresholdClass and ThresholdType let each call
 * tell an exact instance from a managed subclass.
 */
using System;
using Android.Runtime;

namespace Com.Adobe.Fre
{
	// Metadata.xml XPath class reference: path="/api/package[@name='com.adobe.fre']/class[@name='FREASErrorException']"
	[global::Android.Runtime.Register ("com/adobe/fre/FREASErrorException", DoNotGenerateAcw=true)]
	public class FREASErrorException : global::Java.Lang.Exception {
		// Metadata.xml XPath field reference: path="/api/package[@name='com.adobe.fre']/class[@name='FREASErrorException']/field[@name='serialVersionUID']"
		[Register ("serialVersionUID")]
		public const long SerialVersionUID = (long) 1;
		/// <summary>
		/// Filled by the FindClass call in class_ref on first use and reused afterwards; new hides
		/// the base type's field so this type keeps its own class cache.
		/// </summary>
		internal new static IntPtr java_class_handle;

		internal static IntPtr class_ref {
			get {
				return JNIEnv.FindClass("com/adobe/fre/FREASErrorException", ref java_class_handle);
			}
		}

		protected override IntPtr ThresholdClass {
			get { return class_ref; }
		}

		protected override global::System.Type ThresholdType {
			get { return typeof (FREASErrorException); }
		}

		/// <summary>
		/// Used by the runtime to wrap an existing Java object; transfer says whether this wrapper
		/// takes over the given reference.
		/// </summary>
		protected FREASErrorException (IntPtr javaReference, JniHandleOwnership transfer) : base (javaReference, transfer) {}

		static IntPtr id_ctor;
		// Metadata.xml XPath constructor reference: path="/api/package[@name='com.adobe.fre']/class[@name='FREASErrorException']/constructor[@name='FREASErrorException' and count(parameter)=0]"
		[Register (".ctor", "()V", "")]
		public FREASErrorException () : base (IntPtr.Zero, JniHandleOwnership.DoNotTransfer)
		{
			// A nonzero handle means the peer was already bound, so no second Java object is
			// created.
			if (Handle != IntPtr.Zero)
				return;

			// For a managed subclass the Java type registered for that subclass is instantiated,
			// so its overrides are reachable from Java.
			if (GetType () != typeof (FREASErrorException)) {
				SetHandle (
						JNIEnv.StartCreateInstance (GetType (), "()V"),
						JniHandleOwnership.TransferLocalRef);
				JNIEnv.FinishCreateInstance (Handle, "()V");
				return;
			}

			if (id_ctor == IntPtr.Zero)
				id_ctor = JNIEnv.GetMethodID (class_ref, "<init>", "()V");
			// SetHandle runs between StartCreateInstance and FinishCreateInstance so the managed
			// peer is registered before the Java constructor runs.
			SetHandle (
					JNIEnv.StartCreateInstance (class_ref, id_ctor), 
					JniHandleOwnership.TransferLocalRef);
			JNIEnv.FinishCreateInstance (Handle, class_ref, id_ctor);
		}

		static Delegate cb_getThrownException;
#pragma warning disable 0169
		static Delegate GetGetThrownExceptionHandler ()
		{
			if (cb_getThrownException == null)
				cb_getThrownException = JNINativeWrapper.CreateDelegate ((Func<IntPtr, IntPtr, IntPtr>) n_GetThrownException);
			return cb_getThrownException;
		}

		static IntPtr n_GetThrownException (IntPtr jnienv, IntPtr native__this)
		{
			// DoNotTransfer because the JNI caller still owns native__this; the result is handed
			// back to Java as a local reference.
			FREASErrorException __this = global::Java.Lang.Object.GetObject<FREASErrorException> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			return JNIEnv.ToLocalJniHandle (__this.ThrownException);
		}
#pragma warning restore 0169

		static IntPtr id_getThrownException;
		// Metadata.xml XPath method reference: path="/api/package[@name='com.adobe.fre']/class[@name='FREASErrorException']/method[@name='getThrownException' and count(parameter)=0]"
		public virtual global::Com.Adobe . Fre.FREObject ThrownException {
			[Register ("getThrownException", "()Lcom/adobe/fre/FREObject;", "GetGetThrownExceptionHandler")]
			get {
				if (id_getThrownException == IntPtr.Zero)
					id_getThrownException = JNIEnv.GetMethodID (class_ref, "getThrownException", "()Lcom/adobe/fre/FREObject;");
				// For a subclass the call is made nonvirtually against this class, otherwise Java
				// would dispatch back into the managed override and recurse.
				if (GetType () == ThresholdType)
					return global::Java.Lang.Object.GetObject<global::Com.Adobe . Fre.FREObject> (JNIEnv.CallObjectMethod  (Handle, id_getThrownException), JniHandleOwnership.TransferLocalRef);
				else
					return global::Java.Lang.Object.GetObject<global::Com.Adobe . Fre.FREObject> (JNIEnv.CallNonvirtualObjectMethod  (Handle, ThresholdClass, JNIEnv.GetMethodID (ThresholdClass, "getThrownException", "()Lcom/adobe/fre/FREObject;")), JniHandleOwnership.TransferLocalRef);
			}
		}

	}
}
