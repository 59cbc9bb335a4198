/*
 * Lets managed code call a Java object that implements the StringCallback interface, and lets Java
 * call back into managed implementations of it. The constructor checks the handle against the
 * interface class and holds the object's concrete class with a global reference. Pass uses that
 * reference to find the pass method, and Dispose releases it. n_Pass is the entry point Java
 * reaches through the handler named in IStringCallback's Register attribute.
 */
using System;
using Android.Runtime;

namespace Com.Galsazo.One.Reward.Popup
{
	// Metadata.xml XPath interface reference: path="/api/package[@name='com.galsazo.one.reward.popup']/interface[@name='StringCallback']"
	[global::Android.Runtime.Register ("com/galsazo/one/reward/popup/StringCallback", DoNotGenerateAcw=true)]
	internal class IStringCallbackInvoker : global::Java.Lang.Object, IStringCallback {
		/// <summary>
		/// Interface class handle, used only to check incoming handles. Method lookups use the
		/// per-instance class_ref instead.
		/// </summary>
		static IntPtr java_class_ref = JNIEnv.FindClass ("com/galsazo/one/reward/popup/StringCallback");

		IntPtr class_ref;

		public static IStringCallback GetObject (IntPtr handle, JniHandleOwnership transfer)
		{
			return global::Java.Lang.Object.GetObject<IStringCallback> (handle, transfer);
		}

		/// <summary>
		/// Throws InvalidCastException, naming the object's real Java class, when the handle does
		/// not implement StringCallback. It runs inside the base constructor call, before class_ref
		/// is set.
		/// </summary>
		static IntPtr Validate (IntPtr handle)
		{
			if (!JNIEnv.IsInstanceOf (handle, java_class_ref))
				throw new InvalidCastException (string.Format ("Unable to convert instance of type '{0}' to type '{1}'.",
						JNIEnv.GetClassNameFromInstance (handle), "com.galsazo.one.reward.popup.StringCallback"));
			return handle;
		}

		protected override void Dispose (bool disposing)
		{
			// Zeroing class_ref after the delete stops a second Dispose from freeing the same
			// global reference twice.
			if (class_ref != IntPtr.Zero)
				JNIEnv.DeleteGlobalRef (class_ref);
			class_ref = IntPtr.Zero;
			base.Dispose (disposing);
		}

		public IStringCallbackInvoker (IntPtr handle, JniHandleOwnership transfer) : base (Validate (handle), transfer)
		{
			// The local reference from GetObjectClass is promoted to a global one so it outlives
			// this JNI frame, then the local one is dropped.
			IntPtr local_ref = JNIEnv.GetObjectClass (Handle);
			class_ref = JNIEnv.NewGlobalRef (local_ref);
			JNIEnv.DeleteLocalRef (local_ref);
		}

		protected override IntPtr ThresholdClass {
			get { return class_ref; }
		}

		protected override global::System.Type ThresholdType {
			get { return typeof (IStringCallbackInvoker); }
		}

		static Delegate cb_pass_Ljava_lang_String_;
		private static Delegate GetPass_Ljava_lang_String_Handler ()
		{
			if (cb_pass_Ljava_lang_String_ == null)
				cb_pass_Ljava_lang_String_ = JNINativeWrapper.CreateDelegate ((Action<IntPtr, IntPtr, IntPtr>) n_Pass_Ljava_lang_String_);
			return cb_pass_Ljava_lang_String_;
		}

		/// <summary>
		/// Java-to-managed path: finds the managed implementation for the Java handle without
		/// taking ownership, converts the Java string and calls Pass on it.
		/// </summary>
		private static void n_Pass_Ljava_lang_String_ (IntPtr jnienv, IntPtr native__this, IntPtr native_p0)
		{
			global::Com.Galsazo.One.Reward.Popup.IStringCallback __this = global::Java.Lang.Object.GetObject<global::Com.Galsazo.One.Reward.Popup.IStringCallback> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			string p0 = JNIEnv.GetString (native_p0, JniHandleOwnership.DoNotTransfer);
			__this.Pass (p0);
		}

		IntPtr id_pass_Ljava_lang_String_;
		public void Pass (string p0)
		{
			// The method ID is cached per instance and looked up on the object's concrete class,
			// not on the interface.
			if (id_pass_Ljava_lang_String_ == IntPtr.Zero)
				id_pass_Ljava_lang_String_ = JNIEnv.GetMethodID (class_ref, "pass", "(Ljava/lang/String;)V");
			// The Java string is a local reference and is deleted as soon as the call returns.
			IntPtr native_p0 = JNIEnv.NewString (p0);
			JNIEnv.CallVoidMethod  (Handle, id_pass_Ljava_lang_String_, new JValue (native_p0));
			JNIEnv.DeleteLocalRef (native_p0);
		}

	}
}
