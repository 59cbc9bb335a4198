/*
 * Wraps a Java event object through JNI and exposes its type string. The class reference and the
 * getType method id are looked up on first use and kept in static fields for later calls.
 */
using System;
using Android.Runtime;

namespace Com.Galsazo.Events
{
	// An event of the SDK: its type names what happened.
	[global::Android.Runtime.Register ("com/galsazo/events/Event", DoNotGenerateAcw=true)]
	public class Event : global::Java.Lang.Object {
		internal static IntPtr java_class_handle;
		internal static IntPtr class_ref {
			get { return JNIEnv.FindClass ("com/galsazo/events/Event", ref java_class_handle); }
		}

		protected override IntPtr ThresholdClass {
			get { return class_ref; }
		}

		protected override global::System.Type ThresholdType {
			get { return typeof (Event); }
		}

		protected Event (IntPtr javaReference, JniHandleOwnership transfer) : base (javaReference, transfer) {}

		static IntPtr id_getType;
		public virtual string Type {
			[Register ("getType", "()Ljava/lang/String;", "")]
			get {
				if (id_getType == IntPtr.Zero)
					id_getType = JNIEnv.GetMethodID (class_ref, "getType", "()Ljava/lang/String;");
				// The local reference of the returned Java string is handed to GetString, which
				// converts it into a C# string.
				return JNIEnv.GetString (JNIEnv.CallObjectMethod (Handle, id_getType), JniHandleOwnership.TransferLocalRef);
			}
		}
	}
}
