/*
 * Binds the Java OneRewardPopup activity so managed code can construct, open or close it, and so
 * Java can reach managed overrides of closePopup. Open and Close are static calls on the Java
 * class. ClosePopup is an instance call that dispatches virtually for a plain OneRewardPopup and
 * nonvirtually for a managed subclass. Open turns its eight strings into Java local references,
 * passes them with the activity, the two floats and the callback in one call, then frees them.
 */
using System;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;
using Android.Webkit;

namespace Com.Galsazo.One.Reward.Popup
{
	// Metadata.xml XPath class reference: path="/api/package[@name='com.galsazo.one.reward.popup']/class[@name='OneRewardPopup']"
	[global::Android.Runtime.Register ("com/galsazo/one/reward/popup/OneRewardPopup", DoNotGenerateAcw=true)]
	public class OneRewardPopup : global::Android.App.Activity {
		internal static new IntPtr java_class_handle;
		internal static new IntPtr class_ref {
			get {
				// The class handle is cached in java_class_handle after the first lookup, and
				// every method ID below is resolved against it.
				return JNIEnv.FindClass ("com/galsazo/one/reward/popup/OneRewardPopup", ref java_class_handle);
			}
		}

		protected override IntPtr ThresholdClass {
			get { return class_ref; }
		}

		protected override global::System.Type ThresholdType {
			get { return typeof (OneRewardPopup); }
		}

		/// <summary>
		/// Wraps an existing Java handle without creating a new Java object.
		/// </summary>
		protected OneRewardPopup (IntPtr javaReference, JniHandleOwnership transfer) : base (javaReference, transfer) {}

		static IntPtr id_ctor;
		// Metadata.xml XPath constructor reference: path="/api/package[@name='com.galsazo.one.reward.popup']/class[@name='OneRewardPopup']/constructor[@name='OneRewardPopup' and count(parameter)=0]"
		[Register (".ctor", "()V", "")]
		public OneRewardPopup () : base (IntPtr.Zero, JniHandleOwnership.DoNotTransfer)
		{
			// Returns early when the handle is already set, so an existing Java object is not
			// replaced by a new one.
			if (Handle != IntPtr.Zero)
				return;

			// A managed subclass gets a Java instance of its own Java type. Only a plain
			// OneRewardPopup uses the cached ()V constructor ID.
			if (GetType () != typeof (OneRewardPopup)) {
				SetHandle (
						JNIEnv.StartCreateInstance (GetType (), "()V"),
						JniHandleOwnership.TransferLocalRef);
				JNIEnv.FinishCreateInstance (Handle, "()V");
				return;
			}

			if (id_ctor == IntPtr.Zero)
				id_ctor = JNIEnv.GetMethodID (class_ref, "<init>", "()V");
			// The handle is bound to this peer before FinishCreateInstance runs the Java
			// constructor, so the peer is findable during construction.
			SetHandle (
					JNIEnv.StartCreateInstance (class_ref, id_ctor),
					JniHandleOwnership.TransferLocalRef);
			JNIEnv.FinishCreateInstance (Handle, class_ref, id_ctor);
		}

		static IntPtr id_close;
		// Metadata.xml XPath method reference: path="/api/package[@name='com.galsazo.one.reward.popup']/class[@name='OneRewardPopup']/method[@name='close' and count(parameter)=0]"
		[Register ("close", "()V", "")]
		public static void Close ()
		{
			// The static method ID is cached on first use. No instance is involved, so there is no
			// virtual or nonvirtual choice as in ClosePopup.
			if (id_close == IntPtr.Zero)
				id_close = JNIEnv.GetStaticMethodID (class_ref, "close", "()V");
			JNIEnv.CallStaticVoidMethod  (class_ref, id_close);
		}

		static Delegate cb_closePopup;
		private static Delegate GetClosePopupHandler ()
		{
			if (cb_closePopup == null)
				cb_closePopup = JNINativeWrapper.CreateDelegate ((Action<IntPtr, IntPtr>) n_ClosePopup);
			return cb_closePopup;
		}

		/// <summary>
		/// Java-to-managed entry for closePopup: finds the managed peer for the Java handle without
		/// taking ownership and calls the virtual ClosePopup, so a subclass override runs.
		/// </summary>
		private static void n_ClosePopup (IntPtr jnienv, IntPtr native__this)
		{
			global::Com.Galsazo.One.Reward.Popup.OneRewardPopup __this = global::Java.Lang.Object.GetObject<global::Com.Galsazo.One.Reward.Popup.OneRewardPopup> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			__this.ClosePopup ();
		}

		static IntPtr id_closePopup;
		// Metadata.xml XPath method reference: path="/api/package[@name='com.galsazo.one.reward.popup']/class[@name='OneRewardPopup']/method[@name='closePopup' and count(parameter)=0]"
		[Register ("closePopup", "()V", "GetClosePopupHandler")]
		public virtual void ClosePopup ()
		{
			if (id_closePopup == IntPtr.Zero)
				id_closePopup = JNIEnv.GetMethodID (class_ref, "closePopup", "()V");
			// For a subclass, the Java base closePopup is called nonvirtually, because a virtual
			// call would come back through n_ClosePopup into the override.
			if (GetType () == ThresholdType)
				JNIEnv.CallVoidMethod  (Handle, id_closePopup);
			else
				JNIEnv.CallNonvirtualVoidMethod  (Handle, ThresholdClass, JNIEnv.GetMethodID (ThresholdClass, "closePopup", "()V"));
		}


		// Metadata.xml XPath method reference: path="/api/package[@name='com.galsazo.one.reward.popup']/class[@name='OneRewardPopup']/method[@name='open' and count(parameter)=12 and parameter[1][@type='android.app.Activity'] and parameter[2][@type='float'] and parameter[3][@type='float'] and parameter[4][@type='java.lang.String'] and parameter[5][@type='java.lang.String'] and parameter[6][@type='java.lang.String'] and parameter[7][@type='java.lang.String'] and parameter[8][@type='java.lang.String'] and parameter[9][@type='java.lang.String'] and parameter[10][@type='java.lang.String'] and parameter[11][@type='java.lang.String'] and parameter[12][@type='com.galsazo.one.reward.popup.StringCallback']"
		[Register ("open", "(Landroid/app/Activity;FFLjava/lang/String;Ljava/lang/String;Ljava/lang/String;Ljava/lang/String;Ljava/lang/String;Ljava/lang/String;Ljava/lang/String;Ljava/lang/String;Lcom/galsazo/one/reward/popup/StringCallback;)V", "")]
		public static unsafe void Open (global::Android.App.Activity p0, float p1, float p2, string p3, string p4, string p5, string p6, string p7, string p8, string p9, string p10, global::Com.Galsazo.One.Reward.Popup.IStringCallback p11)
		{
			// The signature string must match the Java method exactly: one Activity, two floats,
			// eight Strings and a StringCallback, in that order.
			if (id_open_Landroid_app_Activity_FFLjava_lang_String_Ljava_lang_String_Ljava_lang_String_Ljava_lang_String_Ljava_lang_String_Ljava_lang_String_Ljava_lang_String_Ljava_lang_String_Lcom_galsazo_one_reward_popup_StringCallback_ == IntPtr.Zero)
				id_open_Landroid_app_Activity_FFLjava_lang_String_Ljava_lang_String_Ljava_lang_String_Ljava_lang_String_Ljava_lang_String_Ljava_lang_String_Ljava_lang_String_Ljava_lang_String_Lcom_galsazo_one_reward_popup_StringCallback_ = JNIEnv.GetStaticMethodID (class_ref, "open", "(Landroid/app/Activity;FFLjava/lang/String;Ljava/lang/String;Ljava/lang/String;Ljava/lang/String;Ljava/lang/String;Ljava/lang/String;Ljava/lang/String;Ljava/lang/String;Lcom/galsazo/one/reward/popup/StringCallback;)V");
			// Each managed string becomes a separate Java local reference. p0 and p11 are passed
			// by their existing handles, and p1 and p2 go by value.
			IntPtr native_p3 = JNIEnv.NewString (p3);
			IntPtr native_p4 = JNIEnv.NewString (p4);
			IntPtr native_p5 = JNIEnv.NewString (p5);
			IntPtr native_p6 = JNIEnv.NewString (p6);
			IntPtr native_p7 = JNIEnv.NewString (p7);
			IntPtr native_p8 = JNIEnv.NewString (p8);
			IntPtr native_p9 = JNIEnv.NewString (p9);
			IntPtr native_p10 = JNIEnv.NewString (p10);
			JNIEnv.CallStaticVoidMethod  (class_ref, id_open_Landroid_app_Activity_FFLjava_lang_String_Ljava_lang_String_Ljava_lang_String_Ljava_lang_String_Ljava_lang_String_Ljava_lang_String_Ljava_lang_String_Ljava_lang_String_Lcom_galsazo_one_reward_popup_StringCallback_, new JValue (p0), new JValue (p1), new JValue (p2), new JValue (native_p3), new JValue (native_p4), new JValue (native_p5), new JValue (native_p6), new JValue (native_p7), new JValue (native_p8), new JValue (native_p9), new JValue (native_p10), new JValue (p11));
			// All eight local references are released after the call, so repeated calls from the
			// same thread do not pile up local references.
			JNIEnv.DeleteLocalRef (native_p3);
			JNIEnv.DeleteLocalRef (native_p4);
			JNIEnv.DeleteLocalRef (native_p5);
			JNIEnv.DeleteLocalRef (native_p6);
			JNIEnv.DeleteLocalRef (native_p7);
			JNIEnv.DeleteLocalRef (native_p8);
			JNIEnv.DeleteLocalRef (native_p9);
			JNIEnv.DeleteLocalRef (native_p10);
		}

		/// <summary>
		/// Static ID for open, shared by all callers and filled on the first call to Open.
		/// </summary>
		static IntPtr id_open_Landroid_app_Activity_FFLjava_lang_String_Ljava_lang_String_Ljava_lang_String_Ljava_lang_String_Ljava_lang_String_Ljava_lang_String_Ljava_lang_String_Ljava_lang_String_Lcom_galsazo_one_reward_popup_StringCallback_;
		// Metadata.xml XPath class reference: path="/api/package[@name='com.galsazo.one.reward.popup']/class[@name='OneRewardPopup.JSCustomWebViewClient']"
		[global::Android.Runtime.Register ("com/galsazo/one/reward/popup/OneRewardPopup$JSCustomWebViewClient", DoNotGenerateAcw=true)]
		public class JSCustomWebViewClient : global::Android.Webkit.WebViewClient {
			/// <summary>
			/// There is no constructor that creates a new Java instance; this class can only wrap
			/// an existing handle.
			/// </summary>
			protected JSCustomWebViewClient (IntPtr javaReference, JniHandleOwnership transfer) : base (javaReference, transfer) {}
		}
	}
}
