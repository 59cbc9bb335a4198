/*
 * Drives a Java rewards object from C# through JNI. Each call looks up its Java method id on first
 * use and keeps it in a static field; when the runtime type is exactly this class the call is
 * virtual, while for a C# subclass it is made non-virtually on the Java class, with a fresh method
 * id lookup each time. String arguments become Java local references that the method deletes after
 * the call; object arguments go by their existing handles.
 */
using System;
using Android.Runtime;

namespace Com.Galsazo.One.Reward {
    /// <summary>
    /// The SDK's entry: initialised with the rewards server and the player, it loads the player's
    /// data, opens the rewards popup and dispatches the SDK's events.
    /// </summary>
    [Register("com/galsazo/one/reward/OneReward", DoNotGenerateAcw = true)]
    public class OneReward : Java.Lang.Object {
        /// <summary>
        /// Filled by FindClass the first time class_ref is read, and reused afterwards.
        /// </summary>
        internal static IntPtr java_class_handle;
        internal static IntPtr class_ref {
            get { return JNIEnv.FindClass ("com/galsazo/one/reward/OneReward", ref java_class_handle); }
        }

        protected override IntPtr ThresholdClass {
            get { return class_ref; }
        }

        protected override Type ThresholdType {
            get { return typeof (OneReward); }
        }

        /// <summary>
        /// Wraps an existing Java object rather than creating one; transfer says whether this
        /// wrapper takes over the reference.
        /// </summary>
        protected OneReward (IntPtr javaReference, JniHandleOwnership transfer) : base (javaReference, transfer)
        {
        }

        static IntPtr id_ctor;
        [Register (".ctor", "()V", "")]
        public OneReward () : base (IntPtr.Zero, JniHandleOwnership.DoNotTransfer)
        {
            // A handle that is already set means a Java object exists, so none is created.
            if (Handle != IntPtr.Zero)
                return;

            // A C# subclass needs a Java instance of its own registered type, so it is created by
            // type and constructor signature instead of through this class's cached constructor
            // id.
            if (GetType () != typeof (OneReward)) {
                SetHandle (JNIEnv.StartCreateInstance (GetType (), "()V"), JniHandleOwnership.TransferLocalRef);
                JNIEnv.FinishCreateInstance (Handle, "()V");
                return;
            }
            // The plain case uses the cached no-argument constructor id and creates an instance of
            // this class.
            if (id_ctor == IntPtr.Zero)
                id_ctor = JNIEnv.GetMethodID (class_ref, "<init>", "()V");
            SetHandle (JNIEnv.StartCreateInstance (class_ref, id_ctor), JniHandleOwnership.TransferLocalRef);
            JNIEnv.FinishCreateInstance (Handle, class_ref, id_ctor);
        }

        static IntPtr id_init;
        /// <summary>
        /// The six string parameters are passed through in order without change; what each one
        /// means is decided on the Java side.
        /// </summary>
        [Register ("init", "(Ljava/lang/String;Ljava/lang/String;Ljava/lang/String;Ljava/lang/String;Ljava/lang/String;Ljava/lang/String;)V", "")]
        public virtual void Init (string p0, string p1, string p2, string p3, string p4, string p5)
        {
            const string __sig = "(Ljava/lang/String;Ljava/lang/String;Ljava/lang/String;Ljava/lang/String;Ljava/lang/String;Ljava/lang/String;)V";
            if (id_init == IntPtr.Zero)
                id_init = JNIEnv.GetMethodID (class_ref, "init", __sig);
            // All six strings are converted before the call, and the finally deletes every local
            // reference even when the call throws.
            IntPtr[] native = { JNIEnv.NewString (p0), JNIEnv.NewString (p1), JNIEnv.NewString (p2), JNIEnv.NewString (p3), JNIEnv.NewString (p4), JNIEnv.NewString (p5) };
            try {
                // Each converted reference becomes one JValue in the same order, so p0 to p5 map
                // to the Java parameters by position.
                JValue[] __args = Array.ConvertAll (native, n => new JValue (n));
                if (GetType () == ThresholdType)
                    JNIEnv.CallVoidMethod (Handle, id_init, __args);
                else
                    JNIEnv.CallNonvirtualVoidMethod (Handle, ThresholdClass, JNIEnv.GetMethodID (ThresholdClass, "init", __sig), __args);
            } finally {
                foreach (var n in native)
                    JNIEnv.DeleteLocalRef (n);
            }
        }

        static IntPtr id_openPopup;
        [Register ("openPopup", "(Landroid/app/Activity;Ljava/lang/String;)V", "")]
        public virtual void OpenPopup (global::Android.App.Activity p0, string p1)
        {
            const string __sig = "(Landroid/app/Activity;Ljava/lang/String;)V";
            if (id_openPopup == IntPtr.Zero)
                id_openPopup = JNIEnv.GetMethodID (class_ref, "openPopup", __sig);
            // The Activity goes as its own handle; only the string needs a local reference, which
            // is deleted once the call returns.
            IntPtr native_p1 = JNIEnv.NewString (p1);
            if (GetType () == ThresholdType)
                JNIEnv.CallVoidMethod (Handle, id_openPopup, new JValue (p0), new JValue (native_p1));
            else
                JNIEnv.CallNonvirtualVoidMethod (Handle, ThresholdClass, JNIEnv.GetMethodID (ThresholdClass, "openPopup", __sig), new JValue (p0), new JValue (native_p1));
            JNIEnv.DeleteLocalRef (native_p1);
        }

        static IntPtr id_dispatchEvent;
        [Register ("dispatchEvent", "(Lcom/galsazo/events/Event;)V", "")]
        public virtual void DispatchEvent (global::Com.Galsazo.Events.Event p0)
        {
            const string __sig = "(Lcom/galsazo/events/Event;)V";
            if (id_dispatchEvent == IntPtr.Zero)
                id_dispatchEvent = JNIEnv.GetMethodID (class_ref, "dispatchEvent", __sig);
            // The event is passed as the handle of its C# wrapper, with no conversion.
            if (GetType () == ThresholdType)
                JNIEnv.CallVoidMethod (Handle, id_dispatchEvent, new JValue (p0));
            else
                JNIEnv.CallNonvirtualVoidMethod (Handle, ThresholdClass, JNIEnv.GetMethodID (ThresholdClass, "dispatchEvent", __sig), new JValue (p0));
        }

        static IntPtr id_retrieveOneRewardData;
        [Register ("retrieveOneRewardData", "()V", "")]
        public virtual void RetrieveOneRewardData ()
        {
            // Takes no arguments and returns nothing, so whatever it loads is not handed back
            // through this method.
            if (id_retrieveOneRewardData == IntPtr.Zero)
                id_retrieveOneRewardData = JNIEnv.GetMethodID (class_ref, "retrieveOneRewardData", "()V");
            if (GetType () == ThresholdType)
                JNIEnv.CallVoidMethod (Handle, id_retrieveOneRewardData);
            else
                JNIEnv.CallNonvirtualVoidMethod (Handle, ThresholdClass, JNIEnv.GetMethodID (ThresholdClass, "retrieveOneRewardData", "()V"));
        }

        static IntPtr id_getOneRewardResponseData;
        public virtual global::Com.Galsazo.One.Reward.OneRewardResponseData OneRewardResponseData {
            [Register ("getOneRewardResponseData", "()Lcom/galsazo/one/reward/OneRewardResponseData;", "")]
            get {
                const string __sig = "()Lcom/galsazo/one/reward/OneRewardResponseData;";
                if (id_getOneRewardResponseData == IntPtr.Zero)
                    id_getOneRewardResponseData = JNIEnv.GetMethodID (class_ref, "getOneRewardResponseData", __sig);
                // The returned local reference is given to GetObject with TransferLocalRef, so the
                // wrapper owns it and no DeleteLocalRef follows.
                if (GetType () == ThresholdType)
                    return global::Java.Lang.Object.GetObject<global::Com.Galsazo.One.Reward.OneRewardResponseData> (JNIEnv.CallObjectMethod (Handle, id_getOneRewardResponseData), JniHandleOwnership.TransferLocalRef);
                return global::Java.Lang.Object.GetObject<global::Com.Galsazo.One.Reward.OneRewardResponseData> (JNIEnv.CallNonvirtualObjectMethod (Handle, ThresholdClass, JNIEnv.GetMethodID (ThresholdClass, "getOneRewardResponseData", __sig)), JniHandleOwnership.TransferLocalRef);
            }
        }

        static IntPtr id_getExchangeRate;
        public virtual global::Com.Galsazo.One.Reward.ExchangeRate ExchangeRate {
            [Register ("getExchangeRate", "()Lcom/galsazo/one/reward/ExchangeRate;", "")]
            get {
                const string __sig = "()Lcom/galsazo/one/reward/ExchangeRate;";
                if (id_getExchangeRate == IntPtr.Zero)
                    id_getExchangeRate = JNIEnv.GetMethodID (class_ref, "getExchangeRate", __sig);
                // Same pattern as the response data getter: the cached id for an exact type match,
                // a fresh lookup on the threshold class for a subclass.
                if (GetType () == ThresholdType)
                    return global::Java.Lang.Object.GetObject<global::Com.Galsazo.One.Reward.ExchangeRate> (JNIEnv.CallObjectMethod (Handle, id_getExchangeRate), JniHandleOwnership.TransferLocalRef);
                return global::Java.Lang.Object.GetObject<global::Com.Galsazo.One.Reward.ExchangeRate> (JNIEnv.CallNonvirtualObjectMethod (Handle, ThresholdClass, JNIEnv.GetMethodID (ThresholdClass, "getExchangeRate", __sig)), JniHandleOwnership.TransferLocalRef);
            }
        }
    }
}
