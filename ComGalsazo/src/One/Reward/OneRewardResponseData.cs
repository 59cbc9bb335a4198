/*
 * Wraps the Java response object of the rewards SDK through JNI and reads two values from it, a
 * status model and a JSON object. Each getter caches its method id in a static field on first use.
 */
using System;
using Android.Runtime;

namespace Com.Galsazo.One.Reward {
    /// <summary>
    /// What the rewards server answered: the player's status and the raw record.
    /// </summary>
    [Register("com/galsazo/one/reward/OneRewardResponseData", DoNotGenerateAcw = true)]
    public class OneRewardResponseData : Java.Lang.Object {
        internal static IntPtr java_class_handle;
        internal static IntPtr class_ref {
            get { return JNIEnv.FindClass ("com/galsazo/one/reward/OneRewardResponseData", ref java_class_handle); }
        }

        protected override IntPtr ThresholdClass {
            get { return class_ref; }
        }

        protected override Type ThresholdType {
            get { return typeof (OneRewardResponseData); }
        }

        protected OneRewardResponseData (IntPtr javaReference, JniHandleOwnership transfer) : base (javaReference, transfer)
        {
        }

        static IntPtr id_getStatus;
        public virtual global::Com.Galsazo.One.Reward.Models.StatusModel Status {
            [Register ("getStatus", "()Lcom/galsazo/one/reward/models/StatusModel;", "")]
            get {
                // Unlike the getters on OneReward, these always make a virtual call on Handle,
                // with no separate path for a C# subclass.
                if (id_getStatus == IntPtr.Zero)
                    id_getStatus = JNIEnv.GetMethodID (class_ref, "getStatus", "()Lcom/galsazo/one/reward/models/StatusModel;");
                // The local reference of the Java result passes to the returned wrapper, which
                // owns it from then on.
                return global::Java.Lang.Object.GetObject<global::Com.Galsazo.One.Reward.Models.StatusModel> (JNIEnv.CallObjectMethod (Handle, id_getStatus), JniHandleOwnership.TransferLocalRef);
            }
        }

        static IntPtr id_getObj;
        public virtual global::Org.Json.JSONObject Obj {
            [Register ("getObj", "()Lorg/json/JSONObject;", "")]
            get {
                if (id_getObj == IntPtr.Zero)
                    id_getObj = JNIEnv.GetMethodID (class_ref, "getObj", "()Lorg/json/JSONObject;");
                // The JSON object comes back as an Android JSONObject wrapper, not parsed into C#
                // types.
                return global::Java.Lang.Object.GetObject<global::Org.Json.JSONObject> (JNIEnv.CallObjectMethod (Handle, id_getObj), JniHandleOwnership.TransferLocalRef);
            }
        }
    }
}
