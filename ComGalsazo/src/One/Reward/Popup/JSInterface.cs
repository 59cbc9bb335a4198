/*
 * Binds the Java JSInterface class so managed code can create one for a OneRewardPopup and call
 * its closePopup, passData and setAsComplete methods. Each call looks up and caches a JNI method
 * ID. It then dispatches virtually, or, when the object is a managed subclass, calls the Java base
 * implementation nonvirtually. The static handler getters and n_ methods form the reverse path.
 * Java calls into them, and they resolve the managed peer for the Java handle and invoke the
 * virtual managed method, so an override in a subclass receives the call.
 */
using System;
using Android.Runtime;

namespace Com.Galsazo.One.Reward.Popup
{
	// Metadata.xml XPath class reference: path="/api/package[@name='com.galsazo.one.reward.popup']/class[@name='JSInterface']"
	[global::Android.Runtime.Register ("com/galsazo/one/reward/popup/JSInterface", DoNotGenerateAcw=true)]
	public class JSInterface : global::Java.Lang.Object {
		internal static new IntPtr java_class_handle;
		internal static new IntPtr class_ref {
			get {
				// FindClass with a ref field resolves the Java class on first use and returns the
				// stored handle afterwards.
				return JNIEnv.FindClass ("com/galsazo/one/reward/popup/JSInterface", ref java_class_handle);
			}
		}

		protected override IntPtr ThresholdClass {
			get { return class_ref; }
		}

		protected override global::System.Type ThresholdType {
			get { return typeof (JSInterface); }
		}

		/// <summary>
		/// Wraps an existing Java object. The transfer argument says whether this wrapper takes
		/// over the handle.
		/// </summary>
		protected JSInterface (IntPtr javaReference, JniHandleOwnership transfer) : base (javaReference, transfer) {}

		static Delegate cb_closePopup;
		/// <summary>
		/// Builds the delegate once and reuses it. The name matches the connector in ClosePopup's
		/// Register attribute, which is how the runtime finds it.
		/// </summary>
		private static Delegate GetClosePopupHandler ()
		{
			if (cb_closePopup == null)
				cb_closePopup = JNINativeWrapper.CreateDelegate ((Action<IntPtr, IntPtr>) n_ClosePopup);
			return cb_closePopup;
		}

		private static void n_ClosePopup (IntPtr jnienv, IntPtr native__this)
		{
			global::Com.Galsazo.One.Reward.Popup.JSInterface __this = global::Java.Lang.Object.GetObject<global::Com.Galsazo.One.Reward.Popup.JSInterface> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			__this.ClosePopup ();
		}

		static IntPtr id_closePopup;
		// Metadata.xml XPath method reference: path="/api/package[@name='com.galsazo.one.reward.popup']/class[@name='JSInterface']/method[@name='closePopup' and count(parameter)=0]"
		[Register ("closePopup", "()V", "GetClosePopupHandler")]
		public virtual void ClosePopup ()
		{
			if (id_closePopup == IntPtr.Zero)
				id_closePopup = JNIEnv.GetMethodID (class_ref, "closePopup", "()V");
			// GetType equals ThresholdType only for a plain JSInterface. For a managed subclass, a
			// virtual Java call would route back through n_ClosePopup into the subclass override
			// and loop, so the Java base method is invoked nonvirtually instead. Its ID is looked
			// up again on every such call rather than cached.
			if (GetType () == ThresholdType)
				JNIEnv.CallVoidMethod  (Handle, id_closePopup);
			else
				JNIEnv.CallNonvirtualVoidMethod  (Handle, ThresholdClass, JNIEnv.GetMethodID (ThresholdClass, "closePopup", "()V"));
		}


		// Metadata.xml XPath constructor reference: path="/api/package[@name='com.galsazo.one.reward.popup']/class[@name='JSInterface']/constructor[@name='JSInterface' and count(parameter)=1 and parameter[1][@type='com.galsazo.one.reward.popup.OneRewardPopup']]"
		[Register (".ctor", "(Lcom/galsazo/one/reward/popup/OneRewardPopup;)V", "")]
		public unsafe JSInterface (global::Com.Galsazo.One.Reward.Popup.OneRewardPopup p0) : base (IntPtr.Zero, JniHandleOwnership.DoNotTransfer)
		{
			// A nonzero handle means the Java object already exists and this peer is being bound
			// to it, so no new Java instance is made.
			if (Handle != IntPtr.Zero)
				return;

			// For a managed subclass, the Java instance is created from the subclass's own Java
			// type, found from GetType(), so Java sees the subclass and its overrides.
			if (GetType () != typeof (JSInterface)) {
				SetHandle (
						JNIEnv.StartCreateInstance (GetType (), "(Lcom/galsazo/one/reward/popup/OneRewardPopup;)V", new JValue (p0)),
						JniHandleOwnership.TransferLocalRef);
				JNIEnv.FinishCreateInstance (Handle, "(Lcom/galsazo/one/reward/popup/OneRewardPopup;)V", new JValue (p0));
				return;
			}

			if (id_ctor_Lcom_galsazo_one_reward_popup_OneRewardPopup_ == IntPtr.Zero)
				id_ctor_Lcom_galsazo_one_reward_popup_OneRewardPopup_ = JNIEnv.GetMethodID (class_ref, "<init>", "(Lcom/galsazo/one/reward/popup/OneRewardPopup;)V");
			// Creation is split in two. StartCreateInstance allocates the object and SetHandle
			// binds it to this peer before FinishCreateInstance runs the Java constructor, so
			// calls from that constructor back into managed code can find this instance.
			SetHandle (
					JNIEnv.StartCreateInstance (class_ref, id_ctor_Lcom_galsazo_one_reward_popup_OneRewardPopup_, new JValue (p0)),
					JniHandleOwnership.TransferLocalRef);
			JNIEnv.FinishCreateInstance (Handle, class_ref, id_ctor_Lcom_galsazo_one_reward_popup_OneRewardPopup_, new JValue (p0));
		}
		static IntPtr id_ctor_Lcom_galsazo_one_reward_popup_OneRewardPopup_;

		static Delegate cb_passData_Ljava_lang_String_;
		private static Delegate GetPassData_Ljava_lang_String_Handler ()
		{
			if (cb_passData_Ljava_lang_String_ == null)
				cb_passData_Ljava_lang_String_ = JNINativeWrapper.CreateDelegate ((Action<IntPtr, IntPtr, IntPtr>) n_PassData_Ljava_lang_String_);
			return cb_passData_Ljava_lang_String_;
		}

		private static void n_PassData_Ljava_lang_String_ (IntPtr jnienv, IntPtr native__this, IntPtr native_p0)
		{
			global::Com.Galsazo.One.Reward.Popup.JSInterface __this = global::Java.Lang.Object.GetObject<global::Com.Galsazo.One.Reward.Popup.JSInterface> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			string p0 = JNIEnv.GetString (native_p0, JniHandleOwnership.DoNotTransfer);
			__this.PassData (p0);
		}

		static IntPtr id_passData_Ljava_lang_String_;
		// Metadata.xml XPath method reference: path="/api/package[@name='com.galsazo.one.reward.popup']/class[@name='JSInterface']/method[@name='passData' and count(parameter)=1 and parameter[1][@type='java.lang.String']]"
		[Register ("passData", "(Ljava/lang/String;)V", "GetPassData_Ljava_lang_String_Handler")]
		public virtual void PassData (string p0)
		{
			if (id_passData_Ljava_lang_String_ == IntPtr.Zero)
				id_passData_Ljava_lang_String_ = JNIEnv.GetMethodID (class_ref, "passData", "(Ljava/lang/String;)V");
			// The string is converted to a local reference before the branch so both calls can use
			// it. It is freed once either call returns.
			IntPtr native_p0 = JNIEnv.NewString (p0);
			if (GetType () == ThresholdType)
				JNIEnv.CallVoidMethod  (Handle, id_passData_Ljava_lang_String_, new JValue (native_p0));
			else
				JNIEnv.CallNonvirtualVoidMethod  (Handle, ThresholdClass, JNIEnv.GetMethodID (ThresholdClass, "passData", "(Ljava/lang/String;)V"), new JValue (native_p0));
			JNIEnv.DeleteLocalRef (native_p0);
		}

		static Delegate cb_setAsComplete;
		private static Delegate GetSetAsCompleteHandler ()
		{
			if (cb_setAsComplete == null)
				cb_setAsComplete = JNINativeWrapper.CreateDelegate ((Action<IntPtr, IntPtr>) n_SetAsComplete);
			return cb_setAsComplete;
		}

		private static void n_SetAsComplete (IntPtr jnienv, IntPtr native__this)
		{
			global::Com.Galsazo.One.Reward.Popup.JSInterface __this = global::Java.Lang.Object.GetObject<global::Com.Galsazo.One.Reward.Popup.JSInterface> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			__this.SetAsComplete ();
		}

		static IntPtr id_setAsComplete;
		// Metadata.xml XPath method reference: path="/api/package[@name='com.galsazo.one.reward.popup']/class[@name='JSInterface']/method[@name='setAsComplete' and count(parameter)=0]"
		[Register ("setAsComplete", "()V", "GetSetAsCompleteHandler")]
		public virtual void SetAsComplete ()
		{
			if (id_setAsComplete == IntPtr.Zero)
				id_setAsComplete = JNIEnv.GetMethodID (class_ref, "setAsComplete", "()V");
			// Same dispatch rule as ClosePopup: virtual for a plain JSInterface, nonvirtual Java
			// base call for a managed subclass.
			if (GetType () == ThresholdType)
				JNIEnv.CallVoidMethod  (Handle, id_setAsComplete);
			else
				JNIEnv.CallNonvirtualVoidMethod  (Handle, ThresholdClass, JNIEnv.GetMethodID (ThresholdClass, "setAsComplete", "()V"));
		}

	}
}
