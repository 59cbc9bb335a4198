/*
 * Wraps a Java model built from an org.json JSONObject and exposes three read-only values: a float
 * bonus multiplier, a JSON object and a list of PricePointModel rates. The constructor creates the
 * Java object once, for this exact class or a managed subclass. Each property caches its method
 * ID, then calls Java virtually or nonvirtually depending on whether a subclass is the runtime
 * type. Getters that return objects take ownership of the returned local reference while wrapping
 * it, and each property has a static handler and n_ callback so Java can read the managed value,
 * converted back into a Java reference where needed.
 */
using System;
using Android.Runtime;

namespace Com.Galsazo.One.Reward.Models {
    /// <summary>
    /// Represents a member's earnings bonus for a particular tier.
    /// </summary>
    [Register("com/galsazo/one/reward/models/BonusMultiplierModel", DoNotGenerateAcw = true)]
    public class BonusMultiplierModel : Java.Lang.Object {

        /// <summary>
        /// Cached ID of the (JSONObject) constructor, used only when this exact class is
        /// instantiated.
        /// </summary>
        static IntPtr id_ctor_Lorg_json_JSONObject_;
        /// <summary>
        /// Initializes a new instance of the <see cref="Com.Galsazo.One.Reward.Models.BonusMultiplierModel"/> class.
        /// </summary>
        /// <param name="p0">P0.</param>
        [Register(".ctor", "(Lorg/json/JSONObject;)V", "")]
        public BonusMultiplierModel (global::Org.Json.JSONObject p0) : base (IntPtr.Zero, JniHandleOwnership.DoNotTransfer)
        {
            // A Java instance already bound to this object means nothing more should be created.
            if (Handle != IntPtr.Zero)
                return;

            const string __id = "(Lorg/json/JSONObject;)V";
            // Subclass path: create by the subclass's Java type and signature, then return so the
            // exact-class path does not also run.
            if (GetType () != typeof (BonusMultiplierModel)) {
                SetHandle (
                        global::Android.Runtime.JNIEnv.StartCreateInstance (GetType (), __id, new JValue (p0)),
                        JniHandleOwnership.TransferLocalRef);
                global::Android.Runtime.JNIEnv.FinishCreateInstance (Handle, __id, new JValue (p0));
                return;
            }

            // Exact-class path: the constructor ID is resolved once, and the new local reference
            // is handed to this object before the Java constructor runs.
            if (id_ctor_Lorg_json_JSONObject_ == IntPtr.Zero)
                id_ctor_Lorg_json_JSONObject_ = JNIEnv.GetMethodID (class_ref, "<init>", "(Lorg/json/JSONObject;)V");
            SetHandle (
                    global::Android.Runtime.JNIEnv.StartCreateInstance (class_ref, id_ctor_Lorg_json_JSONObject_, new JValue (p0)),
                    JniHandleOwnership.TransferLocalRef);
            JNIEnv.FinishCreateInstance (Handle, class_ref, id_ctor_Lorg_json_JSONObject_, new JValue (p0));
        }
        /// <summary>
        /// Cached delegate for Java calls of getBonusMultiplier, created once by the handler named
        /// in the getter's Register attribute.
        /// </summary>
        static Delegate cb_getBonusMultiplier;
#pragma warning disable 0169
        static Delegate GetGetBonusMultiplierHandler ()
        {
            if (cb_getBonusMultiplier == null)
                cb_getBonusMultiplier = JNINativeWrapper.CreateDelegate ((Func<IntPtr, IntPtr, float>) n_GetBonusMultiplier);
            return cb_getBonusMultiplier;
        }

        /// <summary>
        /// Finds the managed wrapper without taking ownership of the Java this reference and
        /// returns the virtual property, so a subclass override answers Java callers.
        /// </summary>
        static float n_GetBonusMultiplier (IntPtr jnienv, IntPtr native__this)
        {
            global::Com.Galsazo.One.Reward.Models.BonusMultiplierModel __this = global::Java.Lang.Object.GetObject<global::Com.Galsazo.One.Reward.Models.BonusMultiplierModel> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
            return __this.BonusMultiplier;
        }
#pragma warning restore 0169

        static IntPtr id_getBonusMultiplier;
        /// <summary>
        /// Gets the bonus multiplier.
        /// </summary>
        /// <value>The bonus multiplier.</value>
        public virtual float BonusMultiplier {
            [Register ("getBonusMultiplier", "()F", "GetGetBonusMultiplierHandler")]
            get {
                if (id_getBonusMultiplier == IntPtr.Zero)
                    id_getBonusMultiplier = JNIEnv.GetMethodID (class_ref, "getBonusMultiplier", "()F");
                // Virtual call for this exact type; for a subclass, a nonvirtual call on this Java
                // class avoids dispatching back into the managed override.
                if (GetType () == ThresholdType)
                    return JNIEnv.CallFloatMethod (Handle, id_getBonusMultiplier);
                else
                    return JNIEnv.CallNonvirtualFloatMethod (Handle, ThresholdClass, JNIEnv.GetMethodID (ThresholdClass, "getBonusMultiplier", "()F"));
            }
        }

        static Delegate cb_getObj;
#pragma warning disable 0169
        static Delegate GetGetObjHandler ()
        {
            if (cb_getObj == null)
                cb_getObj = JNINativeWrapper.CreateDelegate ((Func<IntPtr, IntPtr, IntPtr>) n_GetObj);
            return cb_getObj;
        }

        /// <summary>
        /// Hands the managed JSONObject back to Java as a new local reference through
        /// ToLocalJniHandle.
        /// </summary>
        static IntPtr n_GetObj (IntPtr jnienv, IntPtr native__this)
        {
            global::Com.Galsazo.One.Reward.Models.BonusMultiplierModel __this = global::Java.Lang.Object.GetObject<global::Com.Galsazo.One.Reward.Models.BonusMultiplierModel> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
            return JNIEnv.ToLocalJniHandle (__this.Obj);
        }
#pragma warning restore 0169

        static IntPtr id_getObj;
        /// <summary>
        /// Gets the JSON representation of the bonus multiplier.
        /// </summary>
        /// <value>The object.</value>
        public virtual global::Org.Json.JSONObject Obj {
            [Register ("getObj", "()Lorg/json/JSONObject;", "GetGetObjHandler")]
            get {
                if (id_getObj == IntPtr.Zero)
                    id_getObj = JNIEnv.GetMethodID (class_ref, "getObj", "()Lorg/json/JSONObject;");
                // TransferLocalRef lets the wrapper returned by GetObject take over the local
                // reference from the call, so the caller has no reference left to delete.
                if (GetType () == ThresholdType)
                    return global::Java.Lang.Object.GetObject<global::Org.Json.JSONObject> (JNIEnv.CallObjectMethod (Handle, id_getObj), JniHandleOwnership.TransferLocalRef);
                else
                    return global::Java.Lang.Object.GetObject<global::Org.Json.JSONObject> (JNIEnv.CallNonvirtualObjectMethod (Handle, ThresholdClass, JNIEnv.GetMethodID (ThresholdClass, "getObj", "()Lorg/json/JSONObject;")), JniHandleOwnership.TransferLocalRef);
            }
        }

        static Delegate cb_getRates;
#pragma warning disable 0169
        static Delegate GetGetRatesHandler ()
        {
            if (cb_getRates == null)
                cb_getRates = JNINativeWrapper.CreateDelegate ((Func<IntPtr, IntPtr, IntPtr>) n_GetRates);
            return cb_getRates;
        }

        /// <summary>
        /// Converts the managed list back into a Java list reference, so Java callers of getRates
        /// receive a Java collection.
        /// </summary>
        static IntPtr n_GetRates (IntPtr jnienv, IntPtr native__this)
        {
            global::Com.Galsazo.One.Reward.Models.BonusMultiplierModel __this = global::Java.Lang.Object.GetObject<global::Com.Galsazo.One.Reward.Models.BonusMultiplierModel> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
            return JavaList<global::Com.Galsazo.One.Reward.Models.PricePointModel>.ToLocalJniHandle (__this.Rates);
        }
#pragma warning restore 0169

        static IntPtr id_getRates;
        /// <summary>
        /// Gets the investment to dollar exchange rates.
        /// </summary>
        /// <value>The rates.</value>
        public virtual global::System.Collections.Generic.IList<global::Com.Galsazo.One.Reward.Models.PricePointModel> Rates {
            // The Java method returns java.util.ArrayList, which JavaList presents as an IList of
            // PricePointModel.
            [Register ("getRates", "()Ljava/util/ArrayList;", "GetGetRatesHandler")]
            get {
                if (id_getRates == IntPtr.Zero)
                    id_getRates = JNIEnv.GetMethodID (class_ref, "getRates", "()Ljava/util/ArrayList;");
                // Both paths wrap the returned list through JavaList.FromJniHandle with
                // TransferLocalRef, taking over the local reference; the choice between them
                // follows the same type check as the other getters.
                if (GetType () == ThresholdType)
                    return JavaList<global::Com.Galsazo.One.Reward.Models.PricePointModel>.FromJniHandle (JNIEnv.CallObjectMethod (Handle, id_getRates), JniHandleOwnership.TransferLocalRef);
                else
                    return JavaList<global::Com.Galsazo.One.Reward.Models.PricePointModel>.FromJniHandle (JNIEnv.CallNonvirtualObjectMethod (Handle, ThresholdClass, JNIEnv.GetMethodID (ThresholdClass, "getRates", "()Ljava/util/ArrayList;")), JniHandleOwnership.TransferLocalRef);
            }
        }

        /// <summary>
        /// Class reference filled on the first FindClass call and reused by the constructor, all
        /// getters and ThresholdClass.
        /// </summary>
        internal static IntPtr java_class_handle;
        internal static IntPtr class_ref {
            get { return JNIEnv.FindClass ("com/galsazo/one/reward/models/BonusMultiplierModel", ref java_class_handle); }
        }

        protected override IntPtr ThresholdClass {
            get { return class_ref; }
        }

        protected override Type ThresholdType {
            get { return typeof (BonusMultiplierModel); }
        }

        /// <summary>
        /// Wraps an existing Java reference, taking or leaving ownership according to transfer.
        /// </summary>
        protected BonusMultiplierModel (IntPtr javaReference, JniHandleOwnership transfer) : base (javaReference, transfer)
        {
        }
    }
}
