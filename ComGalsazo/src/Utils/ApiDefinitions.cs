/*
 * Wraps the Java class com/galsazo/utils/DataWarehouse for C#: four static string fields are read
 * and written through JNI, a no-argument constructor creates instances, and a static log method
 * forwards four strings and a JSONObject. Each member looks up its JNI field or method ID on first
 * use and caches it in a static IntPtr, always through class_ref. Strings passed into Java become
 * new local references that the setters and Log delete after use, while the getters hand the
 * returned reference over to GetString.
 */
using System;
using System.Text;
using Android.Runtime;
using Java.Interop;

namespace Com.Galsazo.Utils {
	// Metadata.xml XPath class reference: path="/api/package[@name='com.galsazo.utils']/class[@name='DataWarehouse']"
	[global::Android.Runtime.Register ("com/galsazo/utils/DataWarehouse", DoNotGenerateAcw=true)]
	public class DataWarehouse : global::Java.Lang.Object {
		/// <summary>
		/// Cached JNI ID of the Java URL field; IntPtr.Zero means it has not been looked up yet.
		/// </summary>
		[global::System.NonSerializedAttribute]
		static IntPtr URL_jfieldId;
		[Register ("URL")]
		public static string Url {
			get {
				// Getter and setter share this cached ID, so whichever runs first pays for the
				// GetStaticFieldID lookup and the other reuses it.
				if (URL_jfieldId == IntPtr.Zero)
					URL_jfieldId = JNIEnv.GetStaticFieldID (class_ref, "URL", "Ljava/lang/String;");
				IntPtr __ret = JNIEnv.GetStaticObjectField (class_ref, URL_jfieldId);
				// TransferLocalRef gives the returned local reference to GetString, which is why
				// no DeleteLocalRef follows here, unlike in the setter.
				return JNIEnv.GetString (__ret, JniHandleOwnership.TransferLocalRef);
			}
			set {
				if (URL_jfieldId == IntPtr.Zero)
					URL_jfieldId = JNIEnv.GetStaticFieldID (class_ref, "URL", "Ljava/lang/String;");
				// The managed string is copied into a new Java string; the static field keeps its
				// own reference to it, so deleting this local reference afterwards does not clear
				// the field.
				IntPtr native_value = JNIEnv.NewString (value);
				JNIEnv.SetStaticField (class_ref, URL_jfieldId, native_value);
				JNIEnv.DeleteLocalRef (native_value);
			}
		}

		// Metadata.xml XPath field reference: path="/api/package[@name='com.galsazo.utils']/class[@name='DataWarehouse']/field[@name='TAG']"
		[Register ("TAG")]
		public const string Tag = (string) "com.galsazo.utils.DataWarehouse";

		[global::System.NonSerializedAttribute]
		static IntPtr appKey_jfieldId;
		[Register ("appKey")]
		public static string AppKey {
			get {
				if (appKey_jfieldId == IntPtr.Zero)
					appKey_jfieldId = JNIEnv.GetStaticFieldID (class_ref, "appKey", "Ljava/lang/String;");
				IntPtr __ret = JNIEnv.GetStaticObjectField (class_ref, appKey_jfieldId);
				return JNIEnv.GetString (__ret, JniHandleOwnership.TransferLocalRef);
			}
			set {
				if (appKey_jfieldId == IntPtr.Zero)
					appKey_jfieldId = JNIEnv.GetStaticFieldID (class_ref, "appKey", "Ljava/lang/String;");
				IntPtr native_value = JNIEnv.NewString (value);
				JNIEnv.SetStaticField (class_ref, appKey_jfieldId, native_value);
				JNIEnv.DeleteLocalRef (native_value);
			}
		}

		[global::System.NonSerializedAttribute]
		static IntPtr appUserId_jfieldId;
		[Register ("appUserId")]
		public static string AppUserId {
			get {
				if (appUserId_jfieldId == IntPtr.Zero)
					appUserId_jfieldId = JNIEnv.GetStaticFieldID (class_ref, "appUserId", "Ljava/lang/String;");
				IntPtr __ret = JNIEnv.GetStaticObjectField (class_ref, appUserId_jfieldId);
				return JNIEnv.GetString (__ret, JniHandleOwnership.TransferLocalRef);
			}
			set {
				if (appUserId_jfieldId == IntPtr.Zero)
					appUserId_jfieldId = JNIEnv.GetStaticFieldID (class_ref, "appUserId", "Ljava/lang/String;");
				IntPtr native_value = JNIEnv.NewString (value);
				JNIEnv.SetStaticField (class_ref, appUserId_jfieldId, native_value);
				JNIEnv.DeleteLocalRef (native_value);
			}
		}

		[global::System.NonSerializedAttribute]
		static IntPtr sessionId_jfieldId;
		[Register ("sessionId")]
		public static string SessionId {
			get {
				if (sessionId_jfieldId == IntPtr.Zero)
					sessionId_jfieldId = JNIEnv.GetStaticFieldID (class_ref, "sessionId", "Ljava/lang/String;");
				IntPtr __ret = JNIEnv.GetStaticObjectField (class_ref, sessionId_jfieldId);
				return JNIEnv.GetString (__ret, JniHandleOwnership.TransferLocalRef);
			}
			set {
				if (sessionId_jfieldId == IntPtr.Zero)
					sessionId_jfieldId = JNIEnv.GetStaticFieldID (class_ref, "sessionId", "Ljava/lang/String;");
				IntPtr native_value = JNIEnv.NewString (value);
				JNIEnv.SetStaticField (class_ref, sessionId_jfieldId, native_value);
				JNIEnv.DeleteLocalRef (native_value);
			}
		}

		/// <summary>
		/// Class handle that FindClass fills on the first read of class_ref and returns on every
		/// later read, so the class is looked up only once.
		/// </summary>
		internal static IntPtr java_class_handle;
		internal static IntPtr class_ref {
			get {
				return JNIEnv.FindClass ("com/galsazo/utils/DataWarehouse", ref java_class_handle);
			}
		}
		
		/// <summary>
		/// ThresholdClass and ThresholdType report this binding's own Java class and managed type
		/// to the Java.Lang.Object base class.
		/// </summary>
		protected override IntPtr ThresholdClass {
			get { return class_ref; }
		}

		protected override global::System.Type ThresholdType {
			get { return typeof (DataWarehouse); }
		}

		/// <summary>
		/// Wraps an already existing Java object; transfer tells the base class whether this
		/// wrapper takes ownership of javaReference.
		/// </summary>
		protected DataWarehouse (IntPtr javaReference, JniHandleOwnership transfer) : base (javaReference, transfer) {}

		static IntPtr id_ctor;
		// Metadata.xml XPath constructor reference: path="/api/package[@name='com.galsazo.utils']/class[@name='DataWarehouse']/constructor[@name='DataWarehouse' and count(parameter)=0]"
		[Register (".ctor", "()V", "")]
		public unsafe DataWarehouse () : base (IntPtr.Zero, JniHandleOwnership.DoNotTransfer)
		{
			// A non-zero handle means a Java peer is already attached, so construction stops here
			// instead of creating a second Java object.
			if (Handle != IntPtr.Zero)
				return;
	
			try {
				
				// A managed subclass has its own Java class, so the instance is created from the
				// runtime type and the "()V" signature; only an exact DataWarehouse uses the
				// cached constructor ID on class_ref.
				if (GetType () != typeof (DataWarehouse)) {
					SetHandle (JNIEnv.StartCreateInstance (GetType (), "()V"), JniHandleOwnership.TransferLocalRef);
					JNIEnv.FinishCreateInstance (Handle, "()V");
					return;
				}
	
				if (id_ctor == IntPtr.Zero)
					id_ctor = JNIEnv.GetMethodID (class_ref, "<init>", "()V");
				// TransferLocalRef lets SetHandle take the new local reference as its own.
				SetHandle (JNIEnv.StartCreateInstance (class_ref, id_ctor), JniHandleOwnership.TransferLocalRef);
				JNIEnv.FinishCreateInstance (Handle, class_ref, id_ctor);
			} finally {
			}
		}

		/// <summary>
		/// Cached ID of the static Java log method taking four Strings and a JSONObject; it stays
		/// zero until Log is first called.
		/// </summary>
		static IntPtr id_log_Ljava_lang_String_Ljava_lang_String_Ljava_lang_String_Ljava_lang_String_Lorg_json_JSONObject_;
		// Metadata.xml XPath method reference: path="/api/package[@name='com.galsazo.utils']/class[@name='DataWarehouse']/method[@name='log' and count(parameter)=5 and parameter[1][@type='java.lang.String'] and parameter[2][@type='java.lang.String'] and parameter[3][@type='java.lang.String'] and parameter[4][@type='java.lang.String'] and parameter[5][@type='org.json.JSONObject']]"
		[Register ("log", "(Ljava/lang/String;Ljava/lang/String;Ljava/lang/String;Ljava/lang/String;Lorg/json/JSONObject;)V", "")]
		public static unsafe void Log (string p0, string p1, string p2, string p3, global::Org.Json.JSONObject p4)
		{
			if (id_log_Ljava_lang_String_Ljava_lang_String_Ljava_lang_String_Ljava_lang_String_Lorg_json_JSONObject_ == IntPtr.Zero)
				id_log_Ljava_lang_String_Ljava_lang_String_Ljava_lang_String_Ljava_lang_String_Lorg_json_JSONObject_ = JNIEnv.GetStaticMethodID (class_ref, "log", "(Ljava/lang/String;Ljava/lang/String;Ljava/lang/String;Ljava/lang/String;Lorg/json/JSONObject;)V");
			// Each string argument becomes a new Java string whose local reference this method
			// owns until the cleanup below.
			IntPtr native_p0 = JNIEnv.NewString (p0);
			IntPtr native_p1 = JNIEnv.NewString (p1);
			IntPtr native_p2 = JNIEnv.NewString (p2);
			IntPtr native_p3 = JNIEnv.NewString (p3);
			JValue[] __args = new JValue [5];
			__args [0] = new JValue (native_p0);
			__args [1] = new JValue (native_p1);
			__args [2] = new JValue (native_p2);
			__args [3] = new JValue (native_p3);
			// The JSONObject already has a Java handle, so JValue passes that handle on and no new
			// reference is created for it.
			__args [4] = new JValue (p4);
			JNIEnv.CallStaticVoidMethod  (class_ref, id_log_Ljava_lang_String_Ljava_lang_String_Ljava_lang_String_Ljava_lang_String_Lorg_json_JSONObject_, __args);
			// Java has finished with the arguments, so the four string references created above
			// are released; p4's reference belongs to its wrapper and is left alone.
			JNIEnv.DeleteLocalRef (native_p0);
			JNIEnv.DeleteLocalRef (native_p1);
			JNIEnv.DeleteLocalRef (native_p2);
			JNIEnv.DeleteLocalRef (native_p3);
		}
	}
}
