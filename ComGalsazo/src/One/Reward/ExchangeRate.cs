/*
 * Exposes a Java exchange-rate object to managed code: it is built from a OneReward instance and
 * answers whether the server-provided rates are expired and how many reward credits or status
 * points a float amount earns. Each query caches its JNI method ID on first use, then calls into
 * Java either virtually or, when a managed subclass is the runtime type, nonvirtually on this
 * class. Each query also has a static handler and n_ callback pair, named in its Register
 * attribute, through which Java calls back into the managed member so subclass overrides are
 * honored.
 */
using System;
using Android.Runtime;

namespace Com.Galsazo.One.Reward {
    /// <summary>
    /// Determines the rates adjusting for pricing investment.
    /// </summary>
    [Register("com/galsazo/one/reward/ExchangeRate", DoNotGenerateAcw = true)]
    public class ExchangeRate : Java.Lang.Object {
        /// <summary>
        /// Logging tag.
        /// </summary>
        [Register("TAG")]
        public const string Tag = "com.galsazo.one.reward.ExchangeRates";

        /// <summary>
        /// Cached constructor ID for (OneReward); filled only on the path where this exact class is
        /// instantiated.
        /// </summary>
        static IntPtr id_ctor_Lcom_galsazo_one_reward_OneReward_;
        /// <summary>
        /// Initializes a new instance of the <see cref="Com.Galsazo.One.Reward.ExchangeRate"/> class.
        /// </summary>
        /// <param name="p0">P0.</param>
        [Register(".ctor", "(Lcom/galsazo/one/reward/OneReward;)V", "")]
        public ExchangeRate (global::Com.Galsazo.One.Reward.OneReward p0) : base (IntPtr.Zero, JniHandleOwnership.DoNotTransfer)
        {
            // Skips creation when a Java instance is already bound to this object.
            if (Handle != IntPtr.Zero)
                return;

            const string __id = "(Lcom/galsazo/one/reward/OneReward;)V";
            // A managed subclass is created from its own Java type by signature; the early return
            // keeps the exact-class path below from creating a second instance.
            if (GetType () != typeof (ExchangeRate)) {
                SetHandle (
                        global::Android.Runtime.JNIEnv.StartCreateInstance (GetType (), __id, new JValue (p0)),
                        JniHandleOwnership.TransferLocalRef);
                global::Android.Runtime.JNIEnv.FinishCreateInstance (Handle, __id, new JValue (p0));
                return;
            }

            // Exact-class path: resolve the constructor ID once, allocate with ownership of the
            // local reference transferred to this object, then run the Java constructor.
            if (id_ctor_Lcom_galsazo_one_reward_OneReward_ == IntPtr.Zero)
                id_ctor_Lcom_galsazo_one_reward_OneReward_ = JNIEnv.GetMethodID (class_ref, "<init>", "(Lcom/galsazo/one/reward/OneReward;)V");
            SetHandle (
                    global::Android.Runtime.JNIEnv.StartCreateInstance (class_ref, id_ctor_Lcom_galsazo_one_reward_OneReward_, new JValue (p0)),
                    JniHandleOwnership.TransferLocalRef);
            JNIEnv.FinishCreateInstance (Handle, class_ref, id_ctor_Lcom_galsazo_one_reward_OneReward_, new JValue (p0));
        }
        /// <summary>
        /// Delegate given to the runtime for Java-to-managed calls of isExchangeRateExpired; the
        /// static field means it is created once and stays reachable.
        /// </summary>
        static Delegate cb_isExchangeRateExpired;
#pragma warning disable 0169
        /// <summary>
        /// Named as the third argument of the getter's Register attribute; returns the cached
        /// wrapper around n_IsExchangeRateExpired, creating it on first request.
        /// </summary>
        static Delegate GetIsExchangeRateExpiredHandler ()
        {
            if (cb_isExchangeRateExpired == null)
                cb_isExchangeRateExpired = JNINativeWrapper.CreateDelegate ((Func<IntPtr, IntPtr, bool>) n_IsExchangeRateExpired);
            return cb_isExchangeRateExpired;
        }

        /// <summary>
        /// Entry point when Java calls the method: finds the managed wrapper for the Java this
        /// reference without taking ownership of it, then reads the virtual property so a subclass
        /// override supplies the answer.
        /// </summary>
        static bool n_IsExchangeRateExpired (IntPtr jnienv, IntPtr native__this)
        {
            global::Com.Galsazo.One.Reward.ExchangeRate __this = global::Java.Lang.Object.GetObject<global::Com.Galsazo.One.Reward.ExchangeRate> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
            return __this.IsExchangeRateExpired;
        }
#pragma warning restore 0169

        /// <summary>
        /// Method ID for the virtual call path; the nonvirtual path below resolves its ID on every
        /// call.
        /// </summary>
        static IntPtr id_isExchangeRateExpired;
        /// <summary>
        /// Identifies whether the exchange rates provided by the server are
        /// expired or not.
        /// </summary>
        /// <value><c>true</c> if 'is exchange rate expired'; otherwise, <c>false</c>.</value>
        public virtual bool IsExchangeRateExpired {
            [Register ("isExchangeRateExpired", "()Z", "GetIsExchangeRateExpiredHandler")]
            get {
                if (id_isExchangeRateExpired == IntPtr.Zero)
                    id_isExchangeRateExpired = JNIEnv.GetMethodID (class_ref, "isExchangeRateExpired", "()Z");
                // When the runtime type is exactly ExchangeRate, a normal virtual Java call is
                // made; for a managed subclass the call is made nonvirtually on this Java class,
                // so the Java implementation runs instead of dispatching back into the subclass
                // override.
                if (GetType () == ThresholdType)
                    return JNIEnv.CallBooleanMethod (Handle, id_isExchangeRateExpired);
                else
                    return JNIEnv.CallNonvirtualBooleanMethod (Handle, ThresholdClass, JNIEnv.GetMethodID (ThresholdClass, "isExchangeRateExpired", "()Z"));
            }
        }

        /// <summary>
        /// Same handler and callback pair as above for getRewardCreditsForAmount(F)I: Java passes
        /// the float amount in and receives the int returned by the managed method.
        /// </summary>
        static Delegate cb_getRewardCreditsForAmount_F;
#pragma warning disable 0169
        static Delegate GetGetRewardCreditsForAmount_FHandler ()
        {
            if (cb_getRewardCreditsForAmount_F == null)
                cb_getRewardCreditsForAmount_F = JNINativeWrapper.CreateDelegate ((Func<IntPtr, IntPtr, float, int>) n_GetRewardCreditsForAmount_F);
            return cb_getRewardCreditsForAmount_F;
        }

        static int n_GetRewardCreditsForAmount_F (IntPtr jnienv, IntPtr native__this, float p0)
        {
            global::Com.Galsazo.One.Reward.ExchangeRate __this = global::Java.Lang.Object.GetObject<global::Com.Galsazo.One.Reward.ExchangeRate> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
            return __this.GetRewardCreditsForAmount (p0);
        }
#pragma warning restore 0169

        static IntPtr id_getRewardCreditsForAmount_F;
        /// <summary>
        /// Given the provided amount, returns the reward credits earned for it.
        /// </summary>
        /// <returns>The reward points for the specified amount.</returns>
        /// <param name="p0">The amount of money invested.</param>
        [Register ("getRewardCreditsForAmount", "(F)I", "GetGetRewardCreditsForAmount_FHandler")]
        public virtual int GetRewardCreditsForAmount (float p0)
        {
            if (id_getRewardCreditsForAmount_F == IntPtr.Zero)
                id_getRewardCreditsForAmount_F = JNIEnv.GetMethodID (class_ref, "getRewardCreditsForAmount", "(F)I");
            // Same dispatch choice as IsExchangeRateExpired; the amount travels as a JNI float, so
            // a value such as 25.5f reaches Java unchanged, and the int result comes back from the
            // Java method.
            if (GetType () == ThresholdType)
                return JNIEnv.CallIntMethod (Handle, id_getRewardCreditsForAmount_F, new JValue (p0));
            else
                return JNIEnv.CallNonvirtualIntMethod (Handle, ThresholdClass, JNIEnv.GetMethodID (ThresholdClass, "getRewardCreditsForAmount", "(F)I"), new JValue (p0));
        }

        /// <summary>
        /// Callback pair for getStatusPointsForAmount, with the same float-in, int-out shape as the
        /// reward-credit pair.
        /// </summary>
        static Delegate cb_getStatusPointsForAmount_F;
#pragma warning disable 0169
        static Delegate GetGetStatusPointsForAmount_FHandler ()
        {
            if (cb_getStatusPointsForAmount_F == null)
                cb_getStatusPointsForAmount_F = JNINativeWrapper.CreateDelegate ((Func<IntPtr, IntPtr, float, int>) n_GetStatusPointsForAmount_F);
            return cb_getStatusPointsForAmount_F;
        }

        static int n_GetStatusPointsForAmount_F (IntPtr jnienv, IntPtr native__this, float p0)
        {
            global::Com.Galsazo.One.Reward.ExchangeRate __this = global::Java.Lang.Object.GetObject<global::Com.Galsazo.One.Reward.ExchangeRate> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
            return __this.GetStatusPointsForAmount (p0);
        }
#pragma warning restore 0169

        static IntPtr id_getStatusPointsForAmount_F;
        /// <summary>
        /// Given the provided amount, returns the status points earned for it.
        /// </summary>
        /// <returns>The status points for amount.</returns>
        /// <param name="p0">Amount.</param>
        [Register ("getStatusPointsForAmount", "(F)I", "GetGetStatusPointsForAmount_FHandler")]
        public virtual int GetStatusPointsForAmount (float p0)
        {
            // Resolves the ID once, then calls virtually for this exact type or nonvirtually for a
            // subclass, as in GetRewardCreditsForAmount.
            if (id_getStatusPointsForAmount_F == IntPtr.Zero)
                id_getStatusPointsForAmount_F = JNIEnv.GetMethodID (class_ref, "getStatusPointsForAmount", "(F)I");
            if (GetType () == ThresholdType)
                return JNIEnv.CallIntMethod (Handle, id_getStatusPointsForAmount_F, new JValue (p0));
            else
                return JNIEnv.CallNonvirtualIntMethod (Handle, ThresholdClass, JNIEnv.GetMethodID (ThresholdClass, "getStatusPointsForAmount", "(F)I"), new JValue (p0));
        }

        /// <summary>
        /// Class reference cached through FindClass; used by the constructor and every query, and
        /// returned as ThresholdClass.
        /// </summary>
        internal static IntPtr java_class_handle;
        internal static IntPtr class_ref {
            get { return JNIEnv.FindClass ("com/galsazo/one/reward/ExchangeRate", ref java_class_handle); }
        }

        protected override IntPtr ThresholdClass {
            get { return class_ref; }
        }

        /// <summary>
        /// Each query compares GetType() with this type to pick virtual or nonvirtual dispatch.
        /// </summary>
        protected override Type ThresholdType {
            get { return typeof (ExchangeRate); }
        }

        /// <summary>
        /// Wraps an existing Java reference, taking or leaving ownership according to transfer.
        /// </summary>
        protected ExchangeRate (IntPtr javaReference, JniHandleOwnership transfer) : base (javaReference, transfer)
        {
        }
    }
}
