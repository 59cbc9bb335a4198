/*
 * Lets C# code use a Java class that implements the FREFunction interface. C# can read and write
 * its two ArrayList fields and invoke its call method, and Java can reach a C# override of that
 * method. Each JNI field ID and method ID is looked up on first use and cached in a static field.
 * Every lookup goes through class_ref, which resolves and caches the Java class handle. When Java
 * calls in, the registered handler wraps the raw handles as managed objects, runs Call, and copies
 * any array changes back to Java.
 */
using System;
using Android.Runtime;

namespace Com.Galmeria
{
	/// <java-name>
	/// com/galmeria/RemoveTagFromDevice
	/// </java-name>
	[global::Android.Runtime.Register ("com/galmeria/RemoveTagFromDevice", DoNotGenerateAcw=true)]
	public class RemoveTagFromDevice : global::Java.Lang.Object, global::Com.Adobe.Fre.IFREFunction {
		/// <summary>
		/// Cached JNI field ID for mDeviceTagsList. It stays zero until the first get or set, and
		/// the getter and setter share it.
		/// </summary>
		static IntPtr mDeviceTagsList_jfieldId;

		/// <java-name>
		/// mDeviceTagsList
		/// </java-name>
		[global::Android.Runtime.RegisterAttribute ("mDeviceTagsList")]
		public global::System.Collections.IList MDeviceTagsList {
			get {
				if (mDeviceTagsList_jfieldId == IntPtr.Zero)
					mDeviceTagsList_jfieldId = JNIEnv.GetFieldID (class_ref, "mDeviceTagsList", "Ljava/util/ArrayList;");
				IntPtr __ret = JNIEnv.GetObjectField (Handle, mDeviceTagsList_jfieldId);
				// TransferLocalRef gives the local reference from GetObjectField to the returned
				// wrapper, so this getter does not delete it.
				return global::Android.Runtime.JavaList.FromJniHandle (__ret, JniHandleOwnership.TransferLocalRef);
			}
			set {
				if (mDeviceTagsList_jfieldId == IntPtr.Zero)
					mDeviceTagsList_jfieldId = JNIEnv.GetFieldID (class_ref, "mDeviceTagsList", "Ljava/util/ArrayList;");
				// The managed list is copied into a new Java list as a local reference. The
				// finally block deletes that reference even if SetField throws, while the field
				// keeps its own reference to the object.
				IntPtr native_value = global::Android.Runtime.JavaList.ToLocalJniHandle (value);
				try {
					JNIEnv.SetField (Handle, mDeviceTagsList_jfieldId, native_value);
				} finally {
					JNIEnv.DeleteLocalRef (native_value);
				}
			}
		}

		static IntPtr mRemovedTags_jfieldId;

		/// <java-name>
		/// mRemovedTags
		/// </java-name>
		[global::Android.Runtime.RegisterAttribute ("mRemovedTags")]
		public global::System.Collections.IList MRemovedTags {
			get {
				if (mRemovedTags_jfieldId == IntPtr.Zero)
					mRemovedTags_jfieldId = JNIEnv.GetFieldID (class_ref, "mRemovedTags", "Ljava/util/ArrayList;");
				IntPtr __ret = JNIEnv.GetObjectField (Handle, mRemovedTags_jfieldId);
				return global::Android.Runtime.JavaList.FromJniHandle (__ret, JniHandleOwnership.TransferLocalRef);
			}
			set {
				if (mRemovedTags_jfieldId == IntPtr.Zero)
					mRemovedTags_jfieldId = JNIEnv.GetFieldID (class_ref, "mRemovedTags", "Ljava/util/ArrayList;");
				// Same pattern as the mDeviceTagsList setter: the local reference is deleted
				// whether or not SetField succeeds.
				IntPtr native_value = global::Android.Runtime.JavaList.ToLocalJniHandle (value);
				try {
					JNIEnv.SetField (Handle, mRemovedTags_jfieldId, native_value);
				} finally {
					JNIEnv.DeleteLocalRef (native_value);
				}
			}
		}

		/// <summary>
		/// Filled in by FindClass the first time class_ref is read, then reused by every field and
		/// method lookup.
		/// </summary>
		internal static IntPtr java_class_handle;
		internal static IntPtr class_ref {
			get {
				return JNIEnv.FindClass ("com/galmeria/RemoveTagFromDevice", ref java_class_handle);
			}
		}

		protected override IntPtr ThresholdClass {
			get { return class_ref; }
		}

		protected override global::System.Type ThresholdType {
			get { return typeof (RemoveTagFromDevice); }
		}

		/// <summary>
		/// Wraps an existing Java object; transfer says whether this wrapper takes ownership of
		/// javaReference.
		/// </summary>
		protected RemoveTagFromDevice (IntPtr javaReference, JniHandleOwnership transfer) : base (javaReference, transfer) {}

		static IntPtr id_ctor;
		[global::Android.Runtime.RegisterAttribute (".ctor", "()V", "")]
		public RemoveTagFromDevice () : base (IntPtr.Zero, JniHandleOwnership.DoNotTransfer)
		{
			// A nonzero Handle means a Java object already backs this instance, so a second one is
			// not created.
			if (Handle != IntPtr.Zero)
				return;

			try {
				// For a C# subclass, the Java object is built from the subclass's own registered
				// Java type, so Java calls reach the subclass overrides.
				if (GetType () != typeof (RemoveTagFromDevice)) {
					SetHandle (JNIEnv.StartCreateInstance (GetType (), "()V"), JniHandleOwnership.TransferLocalRef);
					JNIEnv.FinishCreateInstance (Handle, "()V");
					return;
				}
				if (id_ctor == IntPtr.Zero)
					id_ctor = JNIEnv.GetMethodID (class_ref, "<init>", "()V");
				SetHandle (JNIEnv.StartCreateInstance (class_ref, id_ctor), JniHandleOwnership.TransferLocalRef);
				JNIEnv.FinishCreateInstance (Handle, class_ref, id_ctor);
			} finally {
			}
		}

		/// <summary>
		/// Created once and cached, so every request for the handler returns the same delegate
		/// instance.
		/// </summary>
		static Delegate cb_call_Lcom_adobe_fre_FREContext_arrayLcom_adobe_fre_FREObject_;
		#pragma warning disable 0169
		static Delegate GetCall_Lcom_adobe_fre_FREContext_arrayLcom_adobe_fre_FREObject_Handler ()
		{
			if (cb_call_Lcom_adobe_fre_FREContext_arrayLcom_adobe_fre_FREObject_ == null)
				cb_call_Lcom_adobe_fre_FREContext_arrayLcom_adobe_fre_FREObject_ = JNINativeWrapper.CreateDelegate ((Func<IntPtr, IntPtr, IntPtr, IntPtr, IntPtr>) n_Call_Lcom_adobe_fre_FREContext_arrayLcom_adobe_fre_FREObject_);
			return cb_call_Lcom_adobe_fre_FREContext_arrayLcom_adobe_fre_FREObject_;
		}

		static IntPtr n_Call_Lcom_adobe_fre_FREContext_arrayLcom_adobe_fre_FREObject_ (IntPtr jnienv, IntPtr native__this, IntPtr native_p0, IntPtr native_p1)
		{
			// DoNotTransfer is used because the Java caller still owns these handles.
			global::Com.Galmeria.RemoveTagFromDevice __this = global::Java.Lang.Object.GetObject<global::Com.Galmeria.RemoveTagFromDevice> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			global::Com.Adobe.Fre.FREContext p0 = global::Java.Lang.Object.GetObject<global::Com.Adobe.Fre.FREContext> (native_p0, JniHandleOwnership.DoNotTransfer);
			global::Com.Adobe.Fre.FREObject[] p1 = (global::Com.Adobe.Fre.FREObject[]) JNIEnv.GetArray (native_p1, JniHandleOwnership.DoNotTransfer, typeof (global::Com.Adobe.Fre.FREObject));
			IntPtr __ret = JNIEnv.ToLocalJniHandle (__this.Call (p0, p1));
			// Writes any changes Call made to p1 back into the caller's Java array.
			if (p1 != null)
				JNIEnv.CopyArray (p1, native_p1);
			return __ret;
		}
		#pragma warning restore 0169

		static IntPtr id_call_Lcom_adobe_fre_FREContext_arrayLcom_adobe_fre_FREObject_;
		[global::Android.Runtime.Register ("call", "(Lcom/adobe/fre/FREContext;[Lcom/adobe/fre/FREObject;)Lcom/adobe/fre/FREObject;", "GetCall_Lcom_adobe_fre_FREContext_arrayLcom_adobe_fre_FREObject_Handler")]
		public virtual unsafe global::Com.Adobe.Fre.FREObject Call (global::Com.Adobe.Fre.FREContext p0, global::Com.Adobe.Fre.FREObject[] p1)
		{
			if (id_call_Lcom_adobe_fre_FREContext_arrayLcom_adobe_fre_FREObject_ == IntPtr.Zero)
				id_call_Lcom_adobe_fre_FREContext_arrayLcom_adobe_fre_FREObject_ = JNIEnv.GetMethodID (class_ref, "call", "(Lcom/adobe/fre/FREContext;[Lcom/adobe/fre/FREObject;)Lcom/adobe/fre/FREObject;");
			IntPtr native_p1 = JNIEnv.NewArray (p1);
			try {
				global::Com.Adobe.Fre.FREObject __ret;
				JValue* __args = stackalloc JValue [2];
				__args [0] = new JValue (p0);
				__args [1] = new JValue (native_p1);
				// If the instance is exactly this type, a normal virtual Java call is made. A
				// subclass instead gets a nonvirtual call on ThresholdClass, which runs the Java
				// implementation; otherwise its base call would be dispatched back to the C#
				// override and recurse.
				if (GetType () == ThresholdType)
					__ret =  global::Java.Lang.Object.GetObject<global::Com.Adobe.Fre.FREObject> (JNIEnv.CallObjectMethod  (Handle, id_call_Lcom_adobe_fre_FREContext_arrayLcom_adobe_fre_FREObject_, __args), JniHandleOwnership.TransferLocalRef);
				else
					__ret =  global::Java.Lang.Object.GetObject<global::Com.Adobe.Fre.FREObject> (JNIEnv.CallNonvirtualObjectMethod  (Handle, ThresholdClass, JNIEnv.GetMethodID (ThresholdClass, "call", "(Lcom/adobe/fre/FREContext;[Lcom/adobe/fre/FREObject;)Lcom/adobe/fre/FREObject;"), __args), JniHandleOwnership.TransferLocalRef);
				return __ret;
			} finally {
				// When p1 is null, no array was created and nothing is copied back or deleted.
				if (p1 != null) {
					JNIEnv.CopyArray (native_p1, p1);
					JNIEnv.DeleteLocalRef (native_p1);
				}
			}
		}
	}
}
