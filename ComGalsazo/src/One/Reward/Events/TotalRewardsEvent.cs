/*
 * Wraps a Java event class so managed code can create and hold instances that carry an event type
 * string, a payload object and, in the second constructor, an integer code. Both constructors
 * follow the same order: skip creation when a Java instance is already attached, turn the type
 * string into a Java string, create the Java object for either the managed subclass or this exact
 * class, then release the temporary string. The class reference and constructor IDs are looked up
 * once and reused by every instance.
 */
using System;
using Android.Runtime;

namespace Com.Galsazo.One.Reward.Events {
    /// <summary>
    /// Encapsulates a total rewards event notification.
    /// </summary>
    [Register("com/galsazo/one/reward/events/TotalRewardsEvent", DoNotGenerateAcw = true)]
    public class TotalRewardsEvent : Com.Galsazo.Events.Event {
        /// <summary>
        /// Event type indicating an error in receiving rewards.
        /// </summary>
        [Register("ERROR")]
        public const string Error = "TotalRewardsEvent.error";
        /// <summary>
        /// Event type indicating a successful retrieval of rewards.
        /// </summary>
        [Register("RECEIVED")]
        public const string Received = "TotalRewardsEvent.received";

        /// <summary>
        /// Cache for the Java class reference; JNIEnv.FindClass fills it through the ref argument
        /// on first use and returns the stored value afterwards.
        /// </summary>
        internal static IntPtr java_class_handle;
        internal static IntPtr class_ref {
            get { return JNIEnv.FindClass ("com/galsazo/one/reward/events/TotalRewardsEvent", ref java_class_handle); }
        }

        /// <summary>
        /// Identifies this binding's Java class to the base wrapper.
        /// </summary>
        protected override IntPtr ThresholdClass {
            get { return class_ref; }
        }

        /// <summary>
        /// Identifies this binding's managed type to the base wrapper.
        /// </summary>
        protected override Type ThresholdType {
            get { return typeof (TotalRewardsEvent); }
        }

        /// <summary>
        /// Wraps an existing Java reference; transfer decides whether this object takes over that
        /// reference or leaves it with the caller.
        /// </summary>
        protected TotalRewardsEvent (IntPtr javaReference, JniHandleOwnership transfer) : base (javaReference, transfer)
        {
        }

        /// <summary>
        /// Cached JNI method ID of the Java (String, Object) constructor, resolved only when this
        /// exact class is instantiated.
        /// </summary>
        static IntPtr id_ctor_Ljava_lang_String_Ljava_lang_Object_;
        /// <summary>
        /// Initializes a new instance of the <see cref="Com.Galsazo.One.Reward.Events.TotalRewardsEvent"/> class.
        /// </summary>
        /// <param name="p0">The event type.</param>
        /// <param name="p1">The event payload.</param>
        [Register(".ctor", "(Ljava/lang/String;Ljava/lang/Object;)V", "")]
        public TotalRewardsEvent (string p0, global::Java.Lang.Object p1) : base (IntPtr.Zero, JniHandleOwnership.DoNotTransfer)
        {
            // A nonzero Handle means a Java instance is already bound to this object, so creating
            // another one here would replace it.
            if (Handle != IntPtr.Zero)
                return;

            // The type string must become a Java string local reference before it can travel as a
            // JValue; it is deleted once construction is done.
            IntPtr native_p0 = JNIEnv.NewString (p0);
            const string __id = "(Ljava/lang/String;Ljava/lang/Object;)V";
            // For a managed subclass of this event, GetType() differs, so the instance is created
            // from that subclass's Java type by signature instead of from this class.
            if (GetType () != typeof (TotalRewardsEvent)) {
                SetHandle (
                        global::Android.Runtime.JNIEnv.StartCreateInstance (GetType (), __id, new JValue (native_p0), new JValue (p1)),
                        JniHandleOwnership.TransferLocalRef);
                // Construction is split in two: StartCreateInstance allocates the Java object, and
                // FinishCreateInstance then runs its constructor with the same signature and
                // arguments.
                global::Android.Runtime.JNIEnv.FinishCreateInstance (Handle, __id, new JValue (native_p0), new JValue (p1));
            } else {
                // The constructor ID is resolved on first use and reused afterwards.
                if (id_ctor_Ljava_lang_String_Ljava_lang_Object_ == IntPtr.Zero)
                    id_ctor_Ljava_lang_String_Ljava_lang_Object_ = JNIEnv.GetMethodID (class_ref, "<init>", "(Ljava/lang/String;Ljava/lang/Object;)V");
                // TransferLocalRef makes this object the owner of the local reference returned by
                // StartCreateInstance.
                SetHandle (
                        global::Android.Runtime.JNIEnv.StartCreateInstance (class_ref, id_ctor_Ljava_lang_String_Ljava_lang_Object_, new JValue (native_p0), new JValue (p1)),
                        JniHandleOwnership.TransferLocalRef);
                JNIEnv.FinishCreateInstance (Handle, class_ref, id_ctor_Ljava_lang_String_Ljava_lang_Object_, new JValue (native_p0), new JValue (p1));
            }
            // Runs after either branch so the temporary Java string does not stay in the local
            // reference table.
            JNIEnv.DeleteLocalRef (native_p0);
        }

        /// <summary>
        /// Cached ID for the (String, Object, int) constructor, separate from the two-argument one
        /// because the signature differs.
        /// </summary>
        static IntPtr id_ctor_Ljava_lang_String_Ljava_lang_Object_I;
        /// <summary>
        /// Initializes a new instance of the <see cref="Com.Galsazo.One.Reward.Events.TotalRewardsEvent"/> class.
        /// </summary>
        /// <param name="p0">The event type.</param>
        /// <param name="p1">The event payload.</param>
        /// <param name="p2">The event code.</param>
        [Register(".ctor", "(Ljava/lang/String;Ljava/lang/Object;I)V", "")]
        public TotalRewardsEvent (string p0, global::Java.Lang.Object p1, int p2) : base (IntPtr.Zero, JniHandleOwnership.DoNotTransfer)
        {
            // Same sequence as the two-argument constructor, with the integer code passed as a
            // third JValue.
            if (Handle != IntPtr.Zero)
                return;

            IntPtr native_p0 = JNIEnv.NewString (p0);
            const string __id = "(Ljava/lang/String;Ljava/lang/Object;I)V";
            if (GetType () != typeof (TotalRewardsEvent)) {
                SetHandle (
                        global::Android.Runtime.JNIEnv.StartCreateInstance (GetType (), __id, new JValue (native_p0), new JValue (p1), new JValue (p2)),
                        JniHandleOwnership.TransferLocalRef);
                global::Android.Runtime.JNIEnv.FinishCreateInstance (Handle, __id, new JValue (native_p0), new JValue (p1), new JValue (p2));
            } else {
                if (id_ctor_Ljava_lang_String_Ljava_lang_Object_I == IntPtr.Zero)
                    id_ctor_Ljava_lang_String_Ljava_lang_Object_I = JNIEnv.GetMethodID (class_ref, "<init>", "(Ljava/lang/String;Ljava/lang/Object;I)V");
                SetHandle (
                        global::Android.Runtime.JNIEnv.StartCreateInstance (class_ref, id_ctor_Ljava_lang_String_Ljava_lang_Object_I, new JValue (native_p0), new JValue (p1), new JValue (p2)),
                        JniHandleOwnership.TransferLocalRef);
                JNIEnv.FinishCreateInstance (Handle, class_ref, id_ctor_Ljava_lang_String_Ljava_lang_Object_I, new JValue (native_p0), new JValue (p1), new JValue (p2));
            }
            // Frees the Java string made from the type argument, as in the other constructor.
            JNIEnv.DeleteLocalRef (native_p0);
        }
    }
}
