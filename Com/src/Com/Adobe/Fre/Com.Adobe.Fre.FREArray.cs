/*
 * Wraps a Java array type of FREObject elements for managed code, exposing its length, element
 * access and two static factory methods over JNI. Each instance member looks up its Java method ID
 * once into a static field, then calls it virtually for an exact FREArray or nonvirtually against
 * ThresholdClass for a managed subclass. Arguments are packed into stack-allocated JValue buffers,
 * and Java strings or arrays built for them are released in finally blocks. Static cb_ delegates
 * and n_ methods carry Java calls on getLength, setLength, getObjectAt and setObjectAt back into
 * managed overrides.
 */
using System;
using Android.Runtime;

namespace Com.Adobe.Fre
{
	// Metadata.xml XPath class reference: path="/api/package[@name='com.adobe.fre']/class[@name='FREArray']"
	[global::Android.Runtime.Register ("com/adobe/fre/FREArray", DoNotGenerateAcw=true)]
	public class FREArray : global::Com.Adobe.Fre.FREObject {
		/// <summary>
		/// Per-type class cache filled by class_ref; hides the FREObject field of the same name so
		/// each wrapper type looks up its own Java class.
		/// </summary>
		internal new static IntPtr java_class_handle;

		internal static IntPtr class_ref {
			get {
				return JNIEnv.FindClass("com/adobe/fre/FREArray", ref java_class_handle);
			}
		}

		protected override IntPtr ThresholdClass {
			get { return class_ref; }
		}

		protected override global::System.Type ThresholdType {
			get { return typeof (FREArray); }
		}

		/// <summary>
		/// Lets the runtime wrap a Java FREArray that already exists instead of allocating a new
		/// one.
		/// </summary>
		protected FREArray (IntPtr javaReference, JniHandleOwnership transfer) : base (javaReference, transfer) {}

		/// <summary>
		/// Constructor method ID, looked up on the first exact-type construction and shared by all
		/// later ones.
		/// </summary>
		static IntPtr id_ctor_arrayLcom_adobe_fre_FREObject_;
		// Metadata.xml XPath constructor reference: path="/api/package[@name='com.adobe.fre']/class[@name='FREArray']/constructor[@name='FREArray' and count(parameter)=1 and parameter[1][@type='com.adobe.fre.FREObject[]']]"
		[Register (".ctor", "([Lcom/adobe/fre/FREObject;)V", "")]
		protected unsafe FREArray (global::Com.Adobe.Fre.FREObject[] p0) : base (IntPtr.Zero, JniHandleOwnership.DoNotTransfer)
		{
			if (Handle != IntPtr.Zero)
				return;

			// Copies p0 into a new Java array; its local reference is released in the finally
			// block once the constructor has used it.
			IntPtr native_p0 = JNIEnv.NewArray (p0);
			try {
				JValue* __args = stackalloc JValue [1];
				__args [0] = new JValue (native_p0);
				// Example: for a managed class deriving from FREArray, GetType() differs from
				// typeof(FREArray), so the signature is resolved on the Java type registered for
				// that subclass and the cached ID below is not used.
				if (GetType () != typeof (FREArray)) {
					SetHandle (
							JNIEnv.StartCreateInstance (GetType (), "([Lcom/adobe/fre/FREObject;)V", __args),
							JniHandleOwnership.TransferLocalRef);
					JNIEnv.FinishCreateInstance (Handle, "([Lcom/adobe/fre/FREObject;)V", __args);
					return;
				}

				if (id_ctor_arrayLcom_adobe_fre_FREObject_ == IntPtr.Zero)
					id_ctor_arrayLcom_adobe_fre_FREObject_ = JNIEnv.GetMethodID (class_ref, "<init>", "([Lcom/adobe/fre/FREObject;)V");
				// SetHandle binds the peer between StartCreateInstance and FinishCreateInstance so
				// callbacks made by the Java constructor can find it; TransferLocalRef hands the
				// new local reference to this wrapper.
				SetHandle (
						JNIEnv.StartCreateInstance (class_ref, id_ctor_arrayLcom_adobe_fre_FREObject_, __args),
						JniHandleOwnership.TransferLocalRef);
				JNIEnv.FinishCreateInstance (Handle, class_ref, id_ctor_arrayLcom_adobe_fre_FREObject_, __args);
			} finally {
				// CopyArray writes the Java array's elements back into p0, so changes the Java
				// constructor made are visible to the caller; with p0 null both steps are skipped.
				if (p0 != null) {
					JNIEnv.CopyArray (native_p0, p0);
					JNIEnv.DeleteLocalRef (native_p0);
				}
			}
		}

		static IntPtr id_ctor_Ljava_lang_String_arrayLcom_adobe_fre_FREObject_;
		// Metadata.xml XPath constructor reference: path="/api/package[@name='com.adobe.fre']/class[@name='FREArray']/constructor[@name='FREArray' and count(parameter)=2 and parameter[1][@type='java.lang.String'] and parameter[2][@type='com.adobe.fre.FREObject[]']]"
		[Register (".ctor", "(Ljava/lang/String;[Lcom/adobe/fre/FREObject;)V", "")]
		protected unsafe FREArray (string p0, global::Com.Adobe.Fre.FREObject[] p1) : base (IntPtr.Zero, JniHandleOwnership.DoNotTransfer)
		{
			if (Handle != IntPtr.Zero)
				return;

			// Both native arguments are referenced from __args until FinishCreateInstance returns,
			// so they are freed only in finally, which also covers the early return for
			// subclasses.
			IntPtr native_p0 = JNIEnv.NewString (p0);
			IntPtr native_p1 = JNIEnv.NewArray (p1);
			try {
				JValue* __args = stackalloc JValue [2];
				__args [0] = new JValue (native_p0);
				__args [1] = new JValue (native_p1);
				if (GetType () != typeof (FREArray)) {
					SetHandle (
							JNIEnv.StartCreateInstance (GetType (), "(Ljava/lang/String;[Lcom/adobe/fre/FREObject;)V", __args),
							JniHandleOwnership.TransferLocalRef);
					JNIEnv.FinishCreateInstance (Handle, "(Ljava/lang/String;[Lcom/adobe/fre/FREObject;)V", __args);
					return;
				}

				if (id_ctor_Ljava_lang_String_arrayLcom_adobe_fre_FREObject_ == IntPtr.Zero)
					id_ctor_Ljava_lang_String_arrayLcom_adobe_fre_FREObject_ = JNIEnv.GetMethodID (class_ref, "<init>", "(Ljava/lang/String;[Lcom/adobe/fre/FREObject;)V");
				SetHandle (
						JNIEnv.StartCreateInstance (class_ref, id_ctor_Ljava_lang_String_arrayLcom_adobe_fre_FREObject_, __args),
						JniHandleOwnership.TransferLocalRef);
				JNIEnv.FinishCreateInstance (Handle, class_ref, id_ctor_Ljava_lang_String_arrayLcom_adobe_fre_FREObject_, __args);
			} finally {
				// The string reference is always deleted, while the array is copied back and
				// deleted only when p1 is not null.
				JNIEnv.DeleteLocalRef (native_p0);
				if (p1 != null) {
					JNIEnv.CopyArray (native_p1, p1);
					JNIEnv.DeleteLocalRef (native_p1);
				}
			}
		}

		static Delegate cb_getLength;
#pragma warning disable 0169
		/// <summary>
		/// Lazily builds the marshalling delegate named in the getter's Register attribute; Java
		/// uses it to route getLength on a managed subclass to n_GetLength.
		/// </summary>
		static Delegate GetGetLengthHandler ()
		{
			if (cb_getLength == null)
				cb_getLength = JNINativeWrapper.CreateDelegate ((Func<IntPtr, IntPtr, long>) n_GetLength);
			return cb_getLength;
		}

		/// <summary>
		/// Resolves the managed peer without owning native__this and returns its Length, which may
		/// come from an override.
		/// </summary>
		static long n_GetLength (IntPtr jnienv, IntPtr native__this)
		{
			FREArray __this = global::Java.Lang.Object.GetObject<FREArray> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			return __this.Length;
		}
#pragma warning restore 0169

		static Delegate cb_setLength_J;
#pragma warning disable 0169
		static Delegate GetSetLength_JHandler ()
		{
			if (cb_setLength_J == null)
				cb_setLength_J = JNINativeWrapper.CreateDelegate ((Action<IntPtr, IntPtr, long>) n_SetLength_J);
			return cb_setLength_J;
		}

		/// <summary>
		/// Forwards setLength from Java to the managed setter, which may be overridden.
		/// </summary>
		static void n_SetLength_J (IntPtr jnienv, IntPtr native__this, long p0)
		{
			FREArray __this = global::Java.Lang.Object.GetObject<FREArray> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			__this.Length = p0;
		}
#pragma warning restore 0169

		/// <summary>
		/// Method IDs for the two accessors of Length, a Java long (J) value, each looked up on
		/// first use.
		/// </summary>
		static IntPtr id_getLength;
		static IntPtr id_setLength_J;
		// Metadata.xml XPath method reference: path="/api/package[@name='com.adobe.fre']/class[@name='FREArray']/method[@name='getLength' and count(parameter)=0]"
		// Metadata.xml XPath method reference: path="/api/package[@name='com.adobe.fre']/class[@name='FREArray']/method[@name='setLength' and count(parameter)=1 and parameter[1][@type='long']]"
		public virtual unsafe long Length {
			[Register ("getLength", "()J", "GetGetLengthHandler")]
			get {
				if (id_getLength == IntPtr.Zero)
					id_getLength = JNIEnv.GetMethodID (class_ref, "getLength", "()J");
				// An exact FREArray calls through the cached ID; a subclass resolves the ID on
				// ThresholdClass and calls nonvirtually so Java does not dispatch back into the
				// managed override.
				if (GetType () == ThresholdType)
					return JNIEnv.CallLongMethod  (Handle, id_getLength);
				else
					return JNIEnv.CallNonvirtualLongMethod  (Handle, ThresholdClass, JNIEnv.GetMethodID (ThresholdClass, "getLength", "()J"));
			}
			[Register ("setLength", "(J)V", "GetSetLength_JHandler")]
			set {
				if (id_setLength_J == IntPtr.Zero)
					id_setLength_J = JNIEnv.GetMethodID (class_ref, "setLength", "(J)V");
				JValue* __args = stackalloc JValue [1];
				__args [0] = new JValue (value);
				// Same exact-type and subclass split as the getter, applied to the void setter
				// with the new length in the one-slot buffer.
				if (GetType () == ThresholdType)
					JNIEnv.CallVoidMethod  (Handle, id_setLength_J, __args);
				else
					JNIEnv.CallNonvirtualVoidMethod  (Handle, ThresholdClass, JNIEnv.GetMethodID (ThresholdClass, "setLength", "(J)V"), __args);
			}
		}

		static Delegate cb_getObjectAt_J;
#pragma warning disable 0169
		static Delegate GetGetObjectAt_JHandler ()
		{
			if (cb_getObjectAt_J == null)
				cb_getObjectAt_J = JNINativeWrapper.CreateDelegate ((Func<IntPtr, IntPtr, long, IntPtr>) n_GetObjectAt_J);
			return cb_getObjectAt_J;
		}

		static IntPtr n_GetObjectAt_J (IntPtr jnienv, IntPtr native__this, long p0)
		{
			FREArray __this = global::Java.Lang.Object.GetObject<FREArray> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			// The element is converted to a local JNI reference for return to Java.
			return JNIEnv.ToLocalJniHandle (__this.GetObjectAt (p0));
		}
#pragma warning restore 0169

		static IntPtr id_getObjectAt_J;
		// Metadata.xml XPath method reference: path="/api/package[@name='com.adobe.fre']/class[@name='FREArray']/method[@name='getObjectAt' and count(parameter)=1 and parameter[1][@type='long']]"
		[Register ("getObjectAt", "(J)Lcom/adobe/fre/FREObject;", "GetGetObjectAt_JHandler")]
		public virtual unsafe global::Com.Adobe . Fre.FREObject GetObjectAt (long p0)
		{
			if (id_getObjectAt_J == IntPtr.Zero)
				id_getObjectAt_J = JNIEnv.GetMethodID (class_ref, "getObjectAt", "(J)Lcom/adobe/fre/FREObject;");
			JValue* __args = stackalloc JValue [1];
			__args [0] = new JValue (p0);
			// The returned element is wrapped with TransferLocalRef, so the wrapper owns the local
			// reference the call produced.
			if (GetType () == ThresholdType)
				return global::Java.Lang.Object.GetObject<global::Com.Adobe . Fre.FREObject> (JNIEnv.CallObjectMethod  (Handle, id_getObjectAt_J, __args), JniHandleOwnership.TransferLocalRef);
			else
				return global::Java.Lang.Object.GetObject<global::Com.Adobe . Fre.FREObject> (JNIEnv.CallNonvirtualObjectMethod  (Handle, ThresholdClass, JNIEnv.GetMethodID (ThresholdClass, "getObjectAt", "(J)Lcom/adobe/fre/FREObject;"), __args), JniHandleOwnership.TransferLocalRef);
		}

		static IntPtr id_newArray_I;
		// Metadata.xml XPath method reference: path="/api/package[@name='com.adobe.fre']/class[@name='FREArray']/method[@name='newArray' and count(parameter)=1 and parameter[1][@type='int']]"
		[Register ("newArray", "(I)Lcom/adobe/fre/FREArray;", "")]
		public static unsafe global::Com.Adobe . Fre.FREArray NewArray (int p0)
		{
			// Static methods are looked up with GetStaticMethodID and called on class_ref, so no
			// ThresholdType check is needed: there is no instance to dispatch on.
			if (id_newArray_I == IntPtr.Zero)
				id_newArray_I = JNIEnv.GetStaticMethodID (class_ref, "newArray", "(I)Lcom/adobe/fre/FREArray;");
			JValue* __args = stackalloc JValue [1];
			__args [0] = new JValue (p0);
			return global::Java.Lang.Object.GetObject<global::Com.Adobe . Fre.FREArray> (JNIEnv.CallStaticObjectMethod  (class_ref, id_newArray_I, __args), JniHandleOwnership.TransferLocalRef);
		}

		static IntPtr id_newArray_Ljava_lang_String_IZ;
		// Metadata.xml XPath method reference: path="/api/package[@name='com.adobe.fre']/class[@name='FREArray']/method[@name='newArray' and count(parameter)=3 and parameter[1][@type='java.lang.String'] and parameter[2][@type='int'] and parameter[3][@type='boolean']]"
		[Register ("newArray", "(Ljava/lang/String;IZ)Lcom/adobe/fre/FREArray;", "")]
		public static unsafe global::Com.Adobe . Fre.FREArray NewArray (string p0, int p1, bool p2)
		{
			if (id_newArray_Ljava_lang_String_IZ == IntPtr.Zero)
				id_newArray_Ljava_lang_String_IZ = JNIEnv.GetStaticMethodID (class_ref, "newArray", "(Ljava/lang/String;IZ)Lcom/adobe/fre/FREArray;");
			// The Java string for p0 is deleted in finally, after the result has already been
			// wrapped into __ret.
			IntPtr native_p0 = JNIEnv.NewString (p0);
			try {
				JValue* __args = stackalloc JValue [3];
				__args [0] = new JValue (native_p0);
				__args [1] = new JValue (p1);
				__args [2] = new JValue (p2);
				global::Com.Adobe. Fre.FREArray __ret = global::Java.Lang.Object.GetObject<global::Com.Adobe . Fre.FREArray> (JNIEnv.CallStaticObjectMethod  (class_ref, id_newArray_Ljava_lang_String_IZ, __args), JniHandleOwnership.TransferLocalRef);
				return __ret;
			} finally {
				JNIEnv.DeleteLocalRef (native_p0);
			}
		}

		static Delegate cb_setObjectAt_JLcom_adobe_fre_FREObject_;
#pragma warning disable 0169
		static Delegate GetSetObjectAt_JLcom_adobe_fre_FREObject_Handler ()
		{
			if (cb_setObjectAt_JLcom_adobe_fre_FREObject_ == null)
				cb_setObjectAt_JLcom_adobe_fre_FREObject_ = JNINativeWrapper.CreateDelegate ((Action<IntPtr, IntPtr, long, IntPtr>) n_SetObjectAt_JLcom_adobe_fre_FREObject_);
			return cb_setObjectAt_JLcom_adobe_fre_FREObject_;
		}

		static void n_SetObjectAt_JLcom_adobe_fre_FREObject_ (IntPtr jnienv, IntPtr native__this, long p0, IntPtr native_p1)
		{
			FREArray __this = global::Java.Lang.Object.GetObject<FREArray> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			// The element argument is wrapped without taking ownership, since native_p1 belongs to
			// the JNI caller.
			global::Com.Adobe.Fre.FREObject p1 = global::Java.Lang.Object.GetObject<global::Com.Adobe.Fre.FREObject> (native_p1, JniHandleOwnership.DoNotTransfer);
			__this.SetObjectAt (p0, p1);
		}
#pragma warning restore 0169

		static IntPtr id_setObjectAt_JLcom_adobe_fre_FREObject_;
		// Metadata.xml XPath method reference: path="/api/package[@name='com.adobe.fre']/class[@name='FREArray']/method[@name='setObjectAt' and count(parameter)=2 and parameter[1][@type='long'] and parameter[2][@type='com.adobe.fre.FREObject']]"
		[Register ("setObjectAt", "(JLcom/adobe/fre/FREObject;)V", "GetSetObjectAt_JLcom_adobe_fre_FREObject_Handler")]
		public virtual unsafe void SetObjectAt (long p0, global::Com.Adobe . Fre.FREObject p1)
		{
			if (id_setObjectAt_JLcom_adobe_fre_FREObject_ == IntPtr.Zero)
				id_setObjectAt_JLcom_adobe_fre_FREObject_ = JNIEnv.GetMethodID (class_ref, "setObjectAt", "(JLcom/adobe/fre/FREObject;)V");
			// The signature (JLcom/adobe/fre/FREObject;)V takes the long index first and the
			// element second, matching the order of this buffer.
			JValue* __args = stackalloc JValue [2];
			__args [0] = new JValue (p0);
			__args [1] = new JValue (p1);
			// Same exact-type and subclass dispatch as the other instance members, so a managed
			// override is not re-entered from Java.
			if (GetType () == ThresholdType)
				JNIEnv.CallVoidMethod  (Handle, id_setObjectAt_JLcom_adobe_fre_FREObject_, __args);
			else
				JNIEnv.CallNonvirtualVoidMethod  (Handle, ThresholdClass, JNIEnv.GetMethodID (ThresholdClass, "setObjectAt", "(JLcom/adobe/fre/FREObject;)V"), __args);
		}

	}
}
