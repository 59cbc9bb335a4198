/*
 * Wraps the Java class com/galsazo/one/reward/models/StatusModel so managed code can build it from
 * a JSONObject and a Boolean and read its values through JNI. Each read-only property caches its
 * JNI method ID in a static field on first use. It then calls the Java getter virtually when the
 * runtime type is exactly StatusModel, or non-virtually against ThresholdClass when the instance
 * is a managed subclass. Each property also pairs with a static delegate, built once by a handler
 * method, and an n_ callback that maps the Java object back to its managed wrapper and returns the
 * property value. The class handle and all method IDs are static state shared by every instance.
 */
using System;
using Android.Runtime;

namespace Com.Galsazo.One.Reward.Models
{
	/// <summary>
	/// DoNotGenerateAcw = true keeps a Java callable wrapper from being produced for this type
	/// itself. The Java name here must match the string used by class_ref.
	/// </summary>
	[Register ("com/galsazo/one/reward/models/StatusModel", DoNotGenerateAcw = true)]
	public class StatusModel : Java.Lang.Object
	{
		/// <summary>
		/// Filled by JNIEnv.FindClass through the ref argument the first time class_ref is read,
		/// then reused, so the class lookup happens once.
		/// </summary>
		internal static IntPtr java_class_handle;
		/// <summary>
		/// Every cached method ID and the direct constructor path resolve against this class. The
		/// getters' subclass branch instead uses ThresholdClass, which returns the same value.
		/// </summary>
		internal static IntPtr class_ref {
			get {
				return JNIEnv.FindClass ("com/galsazo/one/reward/models/StatusModel", ref java_class_handle);
			}
		}

		/// <summary>
		/// Each getter compares GetType() with ThresholdType. A mismatch means a managed subclass
		/// wraps the object, and the getter then calls through ThresholdClass non-virtually.
		/// </summary>
		protected override IntPtr ThresholdClass {
			get { return class_ref; }
		}

		protected override Type ThresholdType {
			get { return typeof (StatusModel); }
		}

		/// <summary>
		/// Used by the runtime to wrap an existing Java reference. The transfer value decides
		/// whether this wrapper takes over that JNI reference.
		/// </summary>
		protected StatusModel (IntPtr javaReference, JniHandleOwnership transfer)
			: base (javaReference, transfer)
		{
		}

		/// <summary>
		/// Constructor method ID, resolved lazily on the first direct StatusModel construction and
		/// shared afterwards.
		/// </summary>
		static IntPtr id_ctor_Lorg_json_JSONObject_Ljava_lang_Boolean_;

		[Register (".ctor", "(Lorg/json/JSONObject;Ljava/lang/Boolean;)V", "")]
		public StatusModel (Org.Json.JSONObject p0, Java.Lang.Boolean p1)
			: base (IntPtr.Zero, JniHandleOwnership.DoNotTransfer)
		{
			// A nonzero handle means a Java peer already exists, so no second Java object is
			// created.
			if (Handle != IntPtr.Zero)
				return;

			// For a managed subclass, the Java type of the subclass is instantiated by signature
			// string, because the cached ID belongs only to StatusModel's Java class.
			if (GetType () != typeof (StatusModel)) {
				SetHandle (
					JNIEnv.StartCreateInstance (GetType (), "(Lorg/json/JSONObject;Ljava/lang/Boolean;)V", new JValue (p0), new JValue (p1)),
					JniHandleOwnership.TransferLocalRef);
				// StartCreateInstance allocates the object and FinishCreateInstance runs the
				// constructor. Binding the handle in between lets calls that come back during
				// construction find this wrapper.
				JNIEnv.FinishCreateInstance (Handle, "(Lorg/json/JSONObject;Ljava/lang/Boolean;)V", new JValue (p0), new JValue (p1));
				return;
			}

			// Check-then-assign without a lock; racing threads each look up and store the ID for
			// the same class and signature.
			if (id_ctor_Lorg_json_JSONObject_Ljava_lang_Boolean_ == IntPtr.Zero)
				id_ctor_Lorg_json_JSONObject_Ljava_lang_Boolean_ = JNIEnv.GetMethodID (class_ref, "<init>", "(Lorg/json/JSONObject;Ljava/lang/Boolean;)V");
			// TransferLocalRef hands the new local reference to the wrapper, which turns it into
			// the handle it manages.
			SetHandle (
				JNIEnv.StartCreateInstance (class_ref, id_ctor_Lorg_json_JSONObject_Ljava_lang_Boolean_, new JValue (p0), new JValue (p1)),
				JniHandleOwnership.TransferLocalRef);
			JNIEnv.FinishCreateInstance (Handle, class_ref, id_ctor_Lorg_json_JSONObject_Ljava_lang_Boolean_, new JValue (p0), new JValue (p1));
		}

		/// <summary>
		/// Held in a static field so the delegate stays reachable for as long as Java may invoke
		/// it.
		/// </summary>
		static Delegate cb_getLastStatusChangeTime;
		/// <summary>
		/// The getter's Register attribute names this method, which builds the callback delegate
		/// once and returns the cached instance afterwards.
		/// </summary>
		static Delegate GetGetLastStatusChangeTimeHandler ()
		{
			if (cb_getLastStatusChangeTime == null)
				cb_getLastStatusChangeTime = JNINativeWrapper.CreateDelegate ((Func<IntPtr, IntPtr, long>) n_GetLastStatusChangeTime);
			return cb_getLastStatusChangeTime;
		}

		/// <summary>
		/// Runs when Java calls getLastStatusChangeTime on an object with a managed peer. It finds
		/// the wrapper without taking ownership of native__this, then reads the virtual property,
		/// so an override's value goes back to Java.
		/// </summary>
		static long n_GetLastStatusChangeTime (IntPtr jnienv, IntPtr native__this)
		{
			StatusModel __this = Java.Lang.Object.GetObject<StatusModel> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			return __this.LastStatusChangeTime;
		}

		static IntPtr id_getLastStatusChangeTime;
		public virtual long LastStatusChangeTime {
			[Register ("getLastStatusChangeTime", "()J", "GetGetLastStatusChangeTimeHandler")]
			get {
				// The ID is resolved against class_ref once and reused on every later call in the
				// exact-type branch.
				if (id_getLastStatusChangeTime == IntPtr.Zero)
					id_getLastStatusChangeTime = JNIEnv.GetMethodID (class_ref, "getLastStatusChangeTime", "()J");
				// In the subclass branch a virtual call could dispatch into the managed override,
				// whose base call would land here again. The non-virtual call runs Java's own
				// StatusModel implementation instead. That branch looks up its method ID on every
				// call rather than caching it.
				if (GetType () == ThresholdType)
					return JNIEnv.CallLongMethod (Handle, id_getLastStatusChangeTime);
				else
					return JNIEnv.CallNonvirtualLongMethod (Handle, ThresholdClass, JNIEnv.GetMethodID (ThresholdClass, "getLastStatusChangeTime", "()J"));
			}
		}

		/// <summary>
		/// Callback delegate cache for getObj, created on first request by GetGetObjHandler.
		/// </summary>
		static Delegate cb_getObj;
		static Delegate GetGetObjHandler ()
		{
			if (cb_getObj == null)
				cb_getObj = JNINativeWrapper.CreateDelegate ((Func<IntPtr, IntPtr, IntPtr>) n_GetObj);
			return cb_getObj;
		}

		/// <summary>
		/// Returns a local JNI reference to the JSONObject that the managed property yields, so
		/// Java receives an object reference rather than a managed value.
		/// </summary>
		static IntPtr n_GetObj (IntPtr jnienv, IntPtr native__this)
		{
			StatusModel __this = Java.Lang.Object.GetObject<StatusModel> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			return JNIEnv.ToLocalJniHandle (__this.Obj);
		}

		static IntPtr id_getObj;
		public virtual Org.Json.JSONObject Obj {
			[Register ("getObj", "()Lorg/json/JSONObject;", "GetGetObjHandler")]
			get {
				if (id_getObj == IntPtr.Zero)
					id_getObj = JNIEnv.GetMethodID (class_ref, "getObj", "()Lorg/json/JSONObject;");
				// TransferLocalRef lets the returned JSONObject wrapper take over the local
				// reference produced by the call.
				if (GetType () == ThresholdType)
					return Java.Lang.Object.GetObject<Org.Json.JSONObject> (JNIEnv.CallObjectMethod (Handle, id_getObj), JniHandleOwnership.TransferLocalRef);
				else
					return Java.Lang.Object.GetObject<Org.Json.JSONObject> (JNIEnv.CallNonvirtualObjectMethod (Handle, ThresholdClass, JNIEnv.GetMethodID (ThresholdClass, "getObj", "()Lorg/json/JSONObject;")), JniHandleOwnership.TransferLocalRef);
			}
		}

		static Delegate cb_getStatusExpiration;
		static Delegate GetGetStatusExpirationHandler ()
		{
			if (cb_getStatusExpiration == null)
				cb_getStatusExpiration = JNINativeWrapper.CreateDelegate ((Func<IntPtr, IntPtr, long>) n_GetStatusExpiration);
			return cb_getStatusExpiration;
		}

		/// <summary>
		/// Same lookup-then-read path as the other callbacks, returning a 64-bit value to match the
		/// ()J signature.
		/// </summary>
		static long n_GetStatusExpiration (IntPtr jnienv, IntPtr native__this)
		{
			StatusModel __this = Java.Lang.Object.GetObject<StatusModel> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			return __this.StatusExpiration;
		}

		static IntPtr id_getStatusExpiration;
		/// <summary>
		/// A long getter: the signature ()J pairs with CallLongMethod and CallNonvirtualLongMethod.
		/// A mismatched pair would call with the wrong return type.
		/// </summary>
		public virtual long StatusExpiration {
			[Register ("getStatusExpiration", "()J", "GetGetStatusExpirationHandler")]
			get {
				if (id_getStatusExpiration == IntPtr.Zero)
					id_getStatusExpiration = JNIEnv.GetMethodID (class_ref, "getStatusExpiration", "()J");
				if (GetType () == ThresholdType)
					return JNIEnv.CallLongMethod (Handle, id_getStatusExpiration);
				else
					return JNIEnv.CallNonvirtualLongMethod (Handle, ThresholdClass, JNIEnv.GetMethodID (ThresholdClass, "getStatusExpiration", "()J"));
			}
		}

		static Delegate cb_getStatusId;
		static Delegate GetGetStatusIdHandler ()
		{
			if (cb_getStatusId == null)
				cb_getStatusId = JNINativeWrapper.CreateDelegate ((Func<IntPtr, IntPtr, int>) n_GetStatusId);
			return cb_getStatusId;
		}

		static int n_GetStatusId (IntPtr jnienv, IntPtr native__this)
		{
			StatusModel __this = Java.Lang.Object.GetObject<StatusModel> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			return __this.StatusId;
		}

		static IntPtr id_getStatusId;
		/// <summary>
		/// An int getter following the same cached-ID and threshold check as the other getters.
		/// </summary>
		public virtual int StatusId {
			[Register ("getStatusId", "()I", "GetGetStatusIdHandler")]
			get {
				if (id_getStatusId == IntPtr.Zero)
					id_getStatusId = JNIEnv.GetMethodID (class_ref, "getStatusId", "()I");
				if (GetType () == ThresholdType)
					return JNIEnv.CallIntMethod (Handle, id_getStatusId);
				else
					return JNIEnv.CallNonvirtualIntMethod (Handle, ThresholdClass, JNIEnv.GetMethodID (ThresholdClass, "getStatusId", "()I"));
			}
		}

		static Delegate cb_getStatusIdPostExpiration;
		static Delegate GetGetStatusIdPostExpirationHandler ()
		{
			if (cb_getStatusIdPostExpiration == null)
				cb_getStatusIdPostExpiration = JNINativeWrapper.CreateDelegate ((Func<IntPtr, IntPtr, int>) n_GetStatusIdPostExpiration);
			return cb_getStatusIdPostExpiration;
		}

		static int n_GetStatusIdPostExpiration (IntPtr jnienv, IntPtr native__this)
		{
			StatusModel __this = Java.Lang.Object.GetObject<StatusModel> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			return __this.StatusIdPostExpiration;
		}

		static IntPtr id_getStatusIdPostExpiration;
		/// <summary>
		/// Same int getter pattern; the signature string appears twice, and both copies must stay
		/// identical to the Java method.
		/// </summary>
		public virtual int StatusIdPostExpiration {
			[Register ("getStatusIdPostExpiration", "()I", "GetGetStatusIdPostExpirationHandler")]
			get {
				if (id_getStatusIdPostExpiration == IntPtr.Zero)
					id_getStatusIdPostExpiration = JNIEnv.GetMethodID (class_ref, "getStatusIdPostExpiration", "()I");
				if (GetType () == ThresholdType)
					return JNIEnv.CallIntMethod (Handle, id_getStatusIdPostExpiration);
				else
					return JNIEnv.CallNonvirtualIntMethod (Handle, ThresholdClass, JNIEnv.GetMethodID (ThresholdClass, "getStatusIdPostExpiration", "()I"));
			}
		}

		static Delegate cb_getStatusPoints;
		static Delegate GetGetStatusPointsHandler ()
		{
			if (cb_getStatusPoints == null)
				cb_getStatusPoints = JNINativeWrapper.CreateDelegate ((Func<IntPtr, IntPtr, int>) n_GetStatusPoints);
			return cb_getStatusPoints;
		}

		static int n_GetStatusPoints (IntPtr jnienv, IntPtr native__this)
		{
			StatusModel __this = Java.Lang.Object.GetObject<StatusModel> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			return __this.StatusPoints;
		}

		static IntPtr id_getStatusPoints;
		/// <summary>
		/// Reads getStatusPoints; the exact-type branch uses the cached ID, while a subclass
		/// triggers a fresh GetMethodID on ThresholdClass.
		/// </summary>
		public virtual int StatusPoints {
			[Register ("getStatusPoints", "()I", "GetGetStatusPointsHandler")]
			get {
				if (id_getStatusPoints == IntPtr.Zero)
					id_getStatusPoints = JNIEnv.GetMethodID (class_ref, "getStatusPoints", "()I");
				if (GetType () == ThresholdType)
					return JNIEnv.CallIntMethod (Handle, id_getStatusPoints);
				else
					return JNIEnv.CallNonvirtualIntMethod (Handle, ThresholdClass, JNIEnv.GetMethodID (ThresholdClass, "getStatusPoints", "()I"));
			}
		}

		static Delegate cb_getStatusPointsExpiration;
		static Delegate GetGetStatusPointsExpirationHandler ()
		{
			if (cb_getStatusPointsExpiration == null)
				cb_getStatusPointsExpiration = JNINativeWrapper.CreateDelegate ((Func<IntPtr, IntPtr, long>) n_GetStatusPointsExpiration);
			return cb_getStatusPointsExpiration;
		}

		static long n_GetStatusPointsExpiration (IntPtr jnienv, IntPtr native__this)
		{
			StatusModel __this = Java.Lang.Object.GetObject<StatusModel> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			return __this.StatusPointsExpiration;
		}

		static IntPtr id_getStatusPointsExpiration;
		/// <summary>
		/// A long getter; its callback delegate is typed Func&lt;IntPtr, IntPtr, long&gt; to match.
		/// </summary>
		public virtual long StatusPointsExpiration {
			[Register ("getStatusPointsExpiration", "()J", "GetGetStatusPointsExpirationHandler")]
			get {
				if (id_getStatusPointsExpiration == IntPtr.Zero)
					id_getStatusPointsExpiration = JNIEnv.GetMethodID (class_ref, "getStatusPointsExpiration", "()J");
				if (GetType () == ThresholdType)
					return JNIEnv.CallLongMethod (Handle, id_getStatusPointsExpiration);
				else
					return JNIEnv.CallNonvirtualLongMethod (Handle, ThresholdClass, JNIEnv.GetMethodID (ThresholdClass, "getStatusPointsExpiration", "()J"));
			}
		}

		static Delegate cb_getStatusPointsInCurrentYear;
		static Delegate GetGetStatusPointsInCurrentYearHandler ()
		{
			if (cb_getStatusPointsInCurrentYear == null)
				cb_getStatusPointsInCurrentYear = JNINativeWrapper.CreateDelegate ((Func<IntPtr, IntPtr, int>) n_GetStatusPointsInCurrentYear);
			return cb_getStatusPointsInCurrentYear;
		}

		static int n_GetStatusPointsInCurrentYear (IntPtr jnienv, IntPtr native__this)
		{
			StatusModel __this = Java.Lang.Object.GetObject<StatusModel> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			return __this.StatusPointsInCurrentYear;
		}

		static IntPtr id_getStatusPointsInCurrentYear;
		/// <summary>
		/// An int getter; GetGetStatusPointsInCurrentYearHandler supplies the callback named in its
		/// Register attribute.
		/// </summary>
		public virtual int StatusPointsInCurrentYear {
			[Register ("getStatusPointsInCurrentYear", "()I", "GetGetStatusPointsInCurrentYearHandler")]
			get {
				if (id_getStatusPointsInCurrentYear == IntPtr.Zero)
					id_getStatusPointsInCurrentYear = JNIEnv.GetMethodID (class_ref, "getStatusPointsInCurrentYear", "()I");
				if (GetType () == ThresholdType)
					return JNIEnv.CallIntMethod (Handle, id_getStatusPointsInCurrentYear);
				else
					return JNIEnv.CallNonvirtualIntMethod (Handle, ThresholdClass, JNIEnv.GetMethodID (ThresholdClass, "getStatusPointsInCurrentYear", "()I"));
			}
		}

		static Delegate cb_getStatusPointsUntilStatusUp;
		static Delegate GetGetStatusPointsUntilStatusUpHandler ()
		{
			if (cb_getStatusPointsUntilStatusUp == null)
				cb_getStatusPointsUntilStatusUp = JNINativeWrapper.CreateDelegate ((Func<IntPtr, IntPtr, int>) n_GetStatusPointsUntilStatusUp);
			return cb_getStatusPointsUntilStatusUp;
		}

		static int n_GetStatusPointsUntilStatusUp (IntPtr jnienv, IntPtr native__this)
		{
			StatusModel __this = Java.Lang.Object.GetObject<StatusModel> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			return __this.StatusPointsUntilStatusUp;
		}

		static IntPtr id_getStatusPointsUntilStatusUp;
		/// <summary>
		/// The int getter for getStatusPointsUntilStatusUp, with the same caching and dispatch
		/// rules.
		/// </summary>
		public virtual int StatusPointsUntilStatusUp {
			[Register ("getStatusPointsUntilStatusUp", "()I", "GetGetStatusPointsUntilStatusUpHandler")]
			get {
				if (id_getStatusPointsUntilStatusUp == IntPtr.Zero)
					id_getStatusPointsUntilStatusUp = JNIEnv.GetMethodID (class_ref, "getStatusPointsUntilStatusUp", "()I");
				if (GetType () == ThresholdType)
					return JNIEnv.CallIntMethod (Handle, id_getStatusPointsUntilStatusUp);
				else
					return JNIEnv.CallNonvirtualIntMethod (Handle, ThresholdClass, JNIEnv.GetMethodID (ThresholdClass, "getStatusPointsUntilStatusUp", "()I"));
			}
		}

		static Delegate cb_getTrAccountId;
		static Delegate GetGetTrAccountIdHandler ()
		{
			if (cb_getTrAccountId == null)
				cb_getTrAccountId = JNINativeWrapper.CreateDelegate ((Func<IntPtr, IntPtr, IntPtr>) n_GetTrAccountId);
			return cb_getTrAccountId;
		}

		/// <summary>
		/// Converts the managed string into a new Java string reference before returning it to
		/// Java.
		/// </summary>
		static IntPtr n_GetTrAccountId (IntPtr jnienv, IntPtr native__this)
		{
			StatusModel __this = Java.Lang.Object.GetObject<StatusModel> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			return JNIEnv.NewString (__this.TrAccountId);
		}

		static IntPtr id_getTrAccountId;
		public virtual string TrAccountId {
			[Register ("getTrAccountId", "()Ljava/lang/String;", "GetGetTrAccountIdHandler")]
			get {
				if (id_getTrAccountId == IntPtr.Zero)
					id_getTrAccountId = JNIEnv.GetMethodID (class_ref, "getTrAccountId", "()Ljava/lang/String;");
				// JNIEnv.GetString turns the returned java.lang.String into a managed string and,
				// with TransferLocalRef, releases the local reference.
				if (GetType () == ThresholdType)
					return JNIEnv.GetString (JNIEnv.CallObjectMethod (Handle, id_getTrAccountId), JniHandleOwnership.TransferLocalRef);
				else
					return JNIEnv.GetString (JNIEnv.CallNonvirtualObjectMethod (Handle, ThresholdClass, JNIEnv.GetMethodID (ThresholdClass, "getTrAccountId", "()Ljava/lang/String;")), JniHandleOwnership.TransferLocalRef);
			}
		}

		static Delegate cb_getTrEnabled;
		static Delegate GetGetTrEnabledHandler ()
		{
			if (cb_getTrEnabled == null)
				cb_getTrEnabled = JNINativeWrapper.CreateDelegate ((Func<IntPtr, IntPtr, bool>) n_GetTrEnabled);
			return cb_getTrEnabled;
		}

		static bool n_GetTrEnabled (IntPtr jnienv, IntPtr native__this)
		{
			StatusModel __this = Java.Lang.Object.GetObject<StatusModel> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			// The Java boolean is passed back through a Func returning bool, matching the ()Z
			// signature.
			return __this.TrEnabled;
		}

		static IntPtr id_getTrEnabled;
		/// <summary>
		/// A boolean getter calling CallBooleanMethod or its non-virtual form, chosen by the same
		/// type comparison.
		/// </summary>
		public virtual bool TrEnabled {
			[Register ("getTrEnabled", "()Z", "GetGetTrEnabledHandler")]
			get {
				if (id_getTrEnabled == IntPtr.Zero)
					id_getTrEnabled = JNIEnv.GetMethodID (class_ref, "getTrEnabled", "()Z");
				if (GetType () == ThresholdType)
					return JNIEnv.CallBooleanMethod (Handle, id_getTrEnabled);
				else
					return JNIEnv.CallNonvirtualBooleanMethod (Handle, ThresholdClass, JNIEnv.GetMethodID (ThresholdClass, "getTrEnabled", "()Z"));
			}
		}

		static Delegate cb_getTrNumber;
		static Delegate GetGetTrNumberHandler ()
		{
			if (cb_getTrNumber == null)
				cb_getTrNumber = JNINativeWrapper.CreateDelegate ((Func<IntPtr, IntPtr, IntPtr>) n_GetTrNumber);
			return cb_getTrNumber;
		}

		static IntPtr n_GetTrNumber (IntPtr jnienv, IntPtr native__this)
		{
			StatusModel __this = Java.Lang.Object.GetObject<StatusModel> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			// As with TrAccountId, the managed value goes back to Java as a new Java string
			// reference.
			return JNIEnv.NewString (__this.TrNumber);
		}

		static IntPtr id_getTrNumber;
		public virtual string TrNumber {
			[Register ("getTrNumber", "()Ljava/lang/String;", "GetGetTrNumberHandler")]
			get {
				if (id_getTrNumber == IntPtr.Zero)
					id_getTrNumber = JNIEnv.GetMethodID (class_ref, "getTrNumber", "()Ljava/lang/String;");
				// Converts and frees the Java string result the same way as TrAccountId.
				if (GetType () == ThresholdType)
					return JNIEnv.GetString (JNIEnv.CallObjectMethod (Handle, id_getTrNumber), JniHandleOwnership.TransferLocalRef);
				else
					return JNIEnv.GetString (JNIEnv.CallNonvirtualObjectMethod (Handle, ThresholdClass, JNIEnv.GetMethodID (ThresholdClass, "getTrNumber", "()Ljava/lang/String;")), JniHandleOwnership.TransferLocalRef);
			}
		}
	}
}
