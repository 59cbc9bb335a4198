/*
 * Wraps the Java class com/galsazo/one/reward/models/OneRewardConfigModel as a .NET object that
 * holds a JNI handle. The constructor builds the Java instance from a JSONObject, and each
 * read-only property forwards to the matching Java getter through JNI. Each getter looks up its
 * JNI method ID on first use and keeps it in a static field. It calls virtually when the runtime
 * type is exactly this class, and non-virtually against ThresholdClass otherwise. Each n_
 * callback, with its Get...Handler, forms the reverse path: Java calling a getter on a subclass
 * instance reaches the .NET override, whose result is converted back into an int or a JNI local
 * reference.
 */
using System;
using Android.Runtime;

namespace Com.Galsazo.One.Reward.Models
{
	/// <summary>
	/// DoNotGenerateAcw=true marks this type as binding an existing Java class, so no Java callable
	/// wrapper is produced for it; subclasses still get one, which the constructor and dispatch
	/// logic below depend on.
	/// </summary>
	[global::Android.Runtime.Register ("com/galsazo/one/reward/models/OneRewardConfigModel", DoNotGenerateAcw=true)]
	public class OneRewardConfigModel : global::Java.Lang.Object {
		/// <summary>
		/// Holds the Java class reference once it is found; FindClass receives it by ref, fills it
		/// on the first lookup and reuses it afterwards.
		/// </summary>
		internal static new IntPtr java_class_handle;
		/// <summary>
		/// Used as the target class for every GetMethodID lookup in this type, so the first
		/// property read or construction triggers the class lookup.
		/// </summary>
		internal static new IntPtr class_ref {
			get {
				return JNIEnv.FindClass ("com/galsazo/one/reward/models/OneRewardConfigModel", ref java_class_handle);
			}
		}

		/// <summary>
		/// The getters compare against ThresholdType and call non-virtually on ThresholdClass when
		/// a subclass is involved, so these two must keep naming this exact class.
		/// </summary>
		protected override IntPtr ThresholdClass {
			get { return class_ref; }
		}

		/// <summary>
		/// A .NET subclass reports a different GetType(), which sends every getter down its
		/// non-virtual branch.
		/// </summary>
		protected override global::System.Type ThresholdType {
			get { return typeof (OneRewardConfigModel); }
		}

		/// <summary>
		/// The runtime uses this constructor to wrap a Java object that already exists; transfer
		/// states whether the wrapper takes over the given reference or leaves it with the caller.
		/// </summary>
		protected OneRewardConfigModel (IntPtr javaReference, JniHandleOwnership transfer) : base (javaReference, transfer)
		{
		}

		/// <summary>
		/// Constructor method ID, zero until the first direct construction of this exact type looks
		/// it up.
		/// </summary>
		static IntPtr id_ctor_Lorg_json_JSONObject_;
		[global::Android.Runtime.Register (".ctor", "(Lorg/json/JSONObject;)V", "")]
		public OneRewardConfigModel (global::Org.Json.JSONObject p0)
			: base (IntPtr.Zero, JniHandleOwnership.DoNotTransfer)
		{
			// A non-zero Handle means a Java instance is already attached, as when Java created
			// the object and the runtime is activating its .NET peer, so creating another would
			// orphan it.
			if (Handle != IntPtr.Zero)
				return;

			// For a .NET subclass the instance is created from the subclass's type, so its Java
			// callable wrapper is instantiated rather than the base class and Java-side overrides
			// can reach .NET.
			if (GetType () != typeof (OneRewardConfigModel)) {
				SetHandle (
						JNIEnv.StartCreateInstance (GetType (), "(Lorg/json/JSONObject;)V", new JValue (p0)),
						JniHandleOwnership.TransferLocalRef);
				// The Java object is allocated first and its constructor runs here, after
				// SetHandle has bound the handle to this wrapper, so callbacks made during
				// construction find a peer.
				JNIEnv.FinishCreateInstance (Handle, "(Lorg/json/JSONObject;)V", new JValue (p0));
				return;
			}

			// Looked up once and reused for every later construction of this exact type.
			if (id_ctor_Lorg_json_JSONObject_ == IntPtr.Zero)
				id_ctor_Lorg_json_JSONObject_ = JNIEnv.GetMethodID (class_ref, "<init>", "(Lorg/json/JSONObject;)V");
			// TransferLocalRef hands the local reference from creation to the wrapper, which takes
			// ownership of it; the caller must not release it again.
			SetHandle (
					JNIEnv.StartCreateInstance (class_ref, id_ctor_Lorg_json_JSONObject_, new JValue (p0)),
					JniHandleOwnership.TransferLocalRef);
			JNIEnv.FinishCreateInstance (Handle, class_ref, id_ctor_Lorg_json_JSONObject_, new JValue (p0));
		}

#pragma warning disable 0169
		static Delegate cb_getCdnWebsiteUrl;
#pragma warning restore 0169

		/// <summary>
		/// Named by the Register attribute on CdnWebsiteUrl, and called when Java native methods
		/// are registered for a subclass. It builds the delegate once and returns the same instance
		/// on later calls.
		/// </summary>
		static Delegate GetGetCdnWebsiteUrlHandler ()
		{
			if (cb_getCdnWebsiteUrl == null)
				cb_getCdnWebsiteUrl = JNINativeWrapper.CreateDelegate ((Func<IntPtr, IntPtr, IntPtr>) n_GetCdnWebsiteUrl);
			return cb_getCdnWebsiteUrl;
		}

		/// <summary>
		/// Java calls this entry point when getCdnWebsiteUrl runs on a subclass instance. It finds
		/// the existing .NET peer for native__this without taking ownership of that reference. It
		/// then reads the property, which may be a .NET override, and returns the string as a new
		/// Java string local reference.
		/// </summary>
		static IntPtr n_GetCdnWebsiteUrl (IntPtr jnienv, IntPtr native__this)
		{
			global::Com.Galsazo.One.Reward.Models.OneRewardConfigModel __this = global::Java.Lang.Object.GetObject<global::Com.Galsazo.One.Reward.Models.OneRewardConfigModel> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			return JNIEnv.NewString (__this.CdnWebsiteUrl);
		}

		static IntPtr id_getCdnWebsiteUrl;
		public virtual unsafe string CdnWebsiteUrl {
			// Metadata.xml XPath method reference: path="/api/package[@name='com.galsazo.one.reward.models']/class[@name='OneRewardConfigModel']/method[@name='getCdnWebsiteUrl' and count(parameter)=0]"
			[global::Android.Runtime.Register ("getCdnWebsiteUrl", "()Ljava/lang/String;", "GetGetCdnWebsiteUrlHandler")]
			get {
				// The cached ID serves only the virtual branch. The non-virtual branch below runs
				// GetMethodID against ThresholdClass on every call.
				if (id_getCdnWebsiteUrl == IntPtr.Zero)
					id_getCdnWebsiteUrl = JNIEnv.GetMethodID (class_ref, "getCdnWebsiteUrl", "()Ljava/lang/String;");
				// A virtual call from a subclass would be dispatched by Java back into the .NET
				// override, and an override calling base would then recurse. Calling the Java
				// implementation non-virtually on ThresholdClass avoids this.
				if (GetType () == ThresholdType)
					return JNIEnv.GetString (JNIEnv.CallObjectMethod (Handle, id_getCdnWebsiteUrl), JniHandleOwnership.TransferLocalRef);
				else
					return JNIEnv.GetString (JNIEnv.CallNonvirtualObjectMethod (Handle, ThresholdClass, JNIEnv.GetMethodID (ThresholdClass, "getCdnWebsiteUrl", "()Ljava/lang/String;")), JniHandleOwnership.TransferLocalRef);
			}
		}

#pragma warning disable 0169
		/// <summary>
		/// Same caching role as cb_getCdnWebsiteUrl, for getDwUrl.
		/// </summary>
		static Delegate cb_getDwUrl;
#pragma warning restore 0169

		static Delegate GetGetDwUrlHandler ()
		{
			if (cb_getDwUrl == null)
				cb_getDwUrl = JNINativeWrapper.CreateDelegate ((Func<IntPtr, IntPtr, IntPtr>) n_GetDwUrl);
			return cb_getDwUrl;
		}

		/// <summary>
		/// Returns the override's DwUrl value to Java as a freshly created Java string local
		/// reference.
		/// </summary>
		static IntPtr n_GetDwUrl (IntPtr jnienv, IntPtr native__this)
		{
			global::Com.Galsazo.One.Reward.Models.OneRewardConfigModel __this = global::Java.Lang.Object.GetObject<global::Com.Galsazo.One.Reward.Models.OneRewardConfigModel> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			return JNIEnv.NewString (__this.DwUrl);
		}

		static IntPtr id_getDwUrl;
		public virtual unsafe string DwUrl {
			// Metadata.xml XPath method reference: path="/api/package[@name='com.galsazo.one.reward.models']/class[@name='OneRewardConfigModel']/method[@name='getDwUrl' and count(parameter)=0]"
			[global::Android.Runtime.Register ("getDwUrl", "()Ljava/lang/String;", "GetGetDwUrlHandler")]
			get {
				// The JNI signature must match the Java method exactly, return type included, or
				// the lookup fails.
				if (id_getDwUrl == IntPtr.Zero)
					id_getDwUrl = JNIEnv.GetMethodID (class_ref, "getDwUrl", "()Ljava/lang/String;");
				if (GetType () == ThresholdType)
					return JNIEnv.GetString (JNIEnv.CallObjectMethod (Handle, id_getDwUrl), JniHandleOwnership.TransferLocalRef);
				else
					return JNIEnv.GetString (JNIEnv.CallNonvirtualObjectMethod (Handle, ThresholdClass, JNIEnv.GetMethodID (ThresholdClass, "getDwUrl", "()Ljava/lang/String;")), JniHandleOwnership.TransferLocalRef);
			}
		}

#pragma warning disable 0169
		/// <summary>
		/// Delegate for the int-returning getNewUserStatusPoints; its Func returns int, not IntPtr,
		/// because a primitive needs no reference conversion.
		/// </summary>
		static Delegate cb_getNewUserStatusPoints;
#pragma warning restore 0169

		static Delegate GetGetNewUserStatusPointsHandler ()
		{
			if (cb_getNewUserStatusPoints == null)
				cb_getNewUserStatusPoints = JNINativeWrapper.CreateDelegate ((Func<IntPtr, IntPtr, int>) n_GetNewUserStatusPoints);
			return cb_getNewUserStatusPoints;
		}

		static int n_GetNewUserStatusPoints (IntPtr jnienv, IntPtr native__this)
		{
			global::Com.Galsazo.One.Reward.Models.OneRewardConfigModel __this = global::Java.Lang.Object.GetObject<global::Com.Galsazo.One.Reward.Models.OneRewardConfigModel> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			// The int goes back to Java as is, so this callback creates no local reference.
			return __this.NewUserStatusPoints;
		}

		static IntPtr id_getNewUserStatusPoints;
		public virtual unsafe int NewUserStatusPoints {
			// Metadata.xml XPath method reference: path="/api/package[@name='com.galsazo.one.reward.models']/class[@name='OneRewardConfigModel']/method[@name='getNewUserStatusPoints' and count(parameter)=0]"
			[global::Android.Runtime.Register ("getNewUserStatusPoints", "()I", "GetGetNewUserStatusPointsHandler")]
			get {
				if (id_getNewUserStatusPoints == IntPtr.Zero)
					id_getNewUserStatusPoints = JNIEnv.GetMethodID (class_ref, "getNewUserStatusPoints", "()I");
				// Int getters call CallIntMethod and return the value directly, with no GetString
				// or GetObject step and no local reference to take over.
				if (GetType () == ThresholdType)
					return JNIEnv.CallIntMethod (Handle, id_getNewUserStatusPoints);
				else
					return JNIEnv.CallNonvirtualIntMethod (Handle, ThresholdClass, JNIEnv.GetMethodID (ThresholdClass, "getNewUserStatusPoints", "()I"));
			}
		}

#pragma warning disable 0169
		/// <summary>
		/// Delegate for getObj, which returns a JSONObject reference rather than a string or
		/// primitive.
		/// </summary>
		static Delegate cb_getObj;
#pragma warning restore 0169

		static Delegate GetGetObjHandler ()
		{
			if (cb_getObj == null)
				cb_getObj = JNINativeWrapper.CreateDelegate ((Func<IntPtr, IntPtr, IntPtr>) n_GetObj);
			return cb_getObj;
		}

		static IntPtr n_GetObj (IntPtr jnienv, IntPtr native__this)
		{
			global::Com.Galsazo.One.Reward.Models.OneRewardConfigModel __this = global::Java.Lang.Object.GetObject<global::Com.Galsazo.One.Reward.Models.OneRewardConfigModel> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			// Converts the override's JSONObject wrapper into a local JNI handle for Java to
			// receive.
			return JNIEnv.ToLocalJniHandle (__this.Obj);
		}

		static IntPtr id_getObj;
		public virtual unsafe global::Org.Json.JSONObject Obj {
			// Metadata.xml XPath method reference: path="/api/package[@name='com.galsazo.one.reward.models']/class[@name='OneRewardConfigModel']/method[@name='getObj' and count(parameter)=0]"
			[global::Android.Runtime.Register ("getObj", "()Lorg/json/JSONObject;", "GetGetObjHandler")]
			get {
				if (id_getObj == IntPtr.Zero)
					id_getObj = JNIEnv.GetMethodID (class_ref, "getObj", "()Lorg/json/JSONObject;");
				// GetObject with TransferLocalRef wraps the returned reference as a JSONObject and
				// takes over the local reference from the call.
				if (GetType () == ThresholdType)
					return global::Java.Lang.Object.GetObject<global::Org.Json.JSONObject> (JNIEnv.CallObjectMethod (Handle, id_getObj), JniHandleOwnership.TransferLocalRef);
				else
					return global::Java.Lang.Object.GetObject<global::Org.Json.JSONObject> (JNIEnv.CallNonvirtualObjectMethod (Handle, ThresholdClass, JNIEnv.GetMethodID (ThresholdClass, "getObj", "()Lorg/json/JSONObject;")), JniHandleOwnership.TransferLocalRef);
			}
		}

#pragma warning disable 0169
		/// <summary>
		/// Delegate for getRetryBackoff; follows the int pattern of NewUserStatusPoints.
		/// </summary>
		static Delegate cb_getRetryBackoff;
#pragma warning restore 0169

		static Delegate GetGetRetryBackoffHandler ()
		{
			if (cb_getRetryBackoff == null)
				cb_getRetryBackoff = JNINativeWrapper.CreateDelegate ((Func<IntPtr, IntPtr, int>) n_GetRetryBackoff);
			return cb_getRetryBackoff;
		}

		static int n_GetRetryBackoff (IntPtr jnienv, IntPtr native__this)
		{
			global::Com.Galsazo.One.Reward.Models.OneRewardConfigModel __this = global::Java.Lang.Object.GetObject<global::Com.Galsazo.One.Reward.Models.OneRewardConfigModel> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			// Returns whatever int the .NET property yields, possibly from a subclass override.
			return __this.RetryBackoff;
		}

		static IntPtr id_getRetryBackoff;
		public virtual unsafe int RetryBackoff {
			// Metadata.xml XPath method reference: path="/api/package[@name='com.galsazo.one.reward.models']/class[@name='OneRewardConfigModel']/method[@name='getRetryBackoff' and count(parameter)=0]"
			[global::Android.Runtime.Register ("getRetryBackoff", "()I", "GetGetRetryBackoffHandler")]
			get {
				if (id_getRetryBackoff == IntPtr.Zero)
					id_getRetryBackoff = JNIEnv.GetMethodID (class_ref, "getRetryBackoff", "()I");
				// Int results pass through unchanged; any range rules for this value are not
				// enforced on this side.
				if (GetType () == ThresholdType)
					return JNIEnv.CallIntMethod (Handle, id_getRetryBackoff);
				else
					return JNIEnv.CallNonvirtualIntMethod (Handle, ThresholdClass, JNIEnv.GetMethodID (ThresholdClass, "getRetryBackoff", "()I"));
			}
		}

#pragma warning disable 0169
		/// <summary>
		/// Delegate for getRewardCreditsCap, another int getter.
		/// </summary>
		static Delegate cb_getRewardCreditsCap;
#pragma warning restore 0169

		static Delegate GetGetRewardCreditsCapHandler ()
		{
			if (cb_getRewardCreditsCap == null)
				cb_getRewardCreditsCap = JNINativeWrapper.CreateDelegate ((Func<IntPtr, IntPtr, int>) n_GetRewardCreditsCap);
			return cb_getRewardCreditsCap;
		}

		static int n_GetRewardCreditsCap (IntPtr jnienv, IntPtr native__this)
		{
			global::Com.Galsazo.One.Reward.Models.OneRewardConfigModel __this = global::Java.Lang.Object.GetObject<global::Com.Galsazo.One.Reward.Models.OneRewardConfigModel> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			return __this.RewardCreditsCap;
		}

		static IntPtr id_getRewardCreditsCap;
		public virtual unsafe int RewardCreditsCap {
			// Metadata.xml XPath method reference: path="/api/package[@name='com.galsazo.one.reward.models']/class[@name='OneRewardConfigModel']/method[@name='getRewardCreditsCap' and count(parameter)=0]"
			[global::Android.Runtime.Register ("getRewardCreditsCap", "()I", "GetGetRewardCreditsCapHandler")]
			get {
				if (id_getRewardCreditsCap == IntPtr.Zero)
					id_getRewardCreditsCap = JNIEnv.GetMethodID (class_ref, "getRewardCreditsCap", "()I");
				// Same exact-type test as the other getters; only the method name and the "()I"
				// signature differ.
				if (GetType () == ThresholdType)
					return JNIEnv.CallIntMethod (Handle, id_getRewardCreditsCap);
				else
					return JNIEnv.CallNonvirtualIntMethod (Handle, ThresholdClass, JNIEnv.GetMethodID (ThresholdClass, "getRewardCreditsCap", "()I"));
			}
		}

#pragma warning disable 0169
		/// <summary>
		/// Delegate for getStatusChangeRetryCount, the last int getter.
		/// </summary>
		static Delegate cb_getStatusChangeRetryCount;
#pragma warning restore 0169

		static Delegate GetGetStatusChangeRetryCountHandler ()
		{
			if (cb_getStatusChangeRetryCount == null)
				cb_getStatusChangeRetryCount = JNINativeWrapper.CreateDelegate ((Func<IntPtr, IntPtr, int>) n_GetStatusChangeRetryCount);
			return cb_getStatusChangeRetryCount;
		}

		static int n_GetStatusChangeRetryCount (IntPtr jnienv, IntPtr native__this)
		{
			global::Com.Galsazo.One.Reward.Models.OneRewardConfigModel __this = global::Java.Lang.Object.GetObject<global::Com.Galsazo.One.Reward.Models.OneRewardConfigModel> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			// Reads the .NET property, so a subclass override takes effect even when the call
			// starts in Java.
			return __this.StatusChangeRetryCount;
		}

		static IntPtr id_getStatusChangeRetryCount;
		public virtual unsafe int StatusChangeRetryCount {
			// Metadata.xml XPath method reference: path="/api/package[@name='com.galsazo.one.reward.models']/class[@name='OneRewardConfigModel']/method[@name='getStatusChangeRetryCount' and count(parameter)=0]"
			[global::Android.Runtime.Register ("getStatusChangeRetryCount", "()I", "GetGetStatusChangeRetryCountHandler")]
			get {
				if (id_getStatusChangeRetryCount == IntPtr.Zero)
					id_getStatusChangeRetryCount = JNIEnv.GetMethodID (class_ref, "getStatusChangeRetryCount", "()I");
				if (GetType () == ThresholdType)
					return JNIEnv.CallIntMethod (Handle, id_getStatusChangeRetryCount);
				else
					return JNIEnv.CallNonvirtualIntMethod (Handle, ThresholdClass, JNIEnv.GetMethodID (ThresholdClass, "getStatusChangeRetryCount", "()I"));
			}
		}

#pragma warning disable 0169
		/// <summary>
		/// Delegate for getStatuses, which returns a Java list instead of a single value.
		/// </summary>
		static Delegate cb_getStatuses;
#pragma warning restore 0169

		static Delegate GetGetStatusesHandler ()
		{
			if (cb_getStatuses == null)
				cb_getStatuses = JNINativeWrapper.CreateDelegate ((Func<IntPtr, IntPtr, IntPtr>) n_GetStatuses);
			return cb_getStatuses;
		}

		static IntPtr n_GetStatuses (IntPtr jnienv, IntPtr native__this)
		{
			global::Com.Galsazo.One.Reward.Models.OneRewardConfigModel __this = global::Java.Lang.Object.GetObject<global::Com.Galsazo.One.Reward.Models.OneRewardConfigModel> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			// Converts the managed list of StatusBracketModel back into a local JNI handle for a
			// Java list, so Java receives a Java collection.
			return global::Android.Runtime.JavaList<global::Com.Galsazo.One.Reward.Models.StatusBracketModel>.ToLocalJniHandle (__this.Statuses);
		}

		static IntPtr id_getStatuses;
		/// <summary>
		/// Java declares the return type as java.util.ArrayList; here it is exposed as IList, so
		/// callers see the list interface.
		/// </summary>
		public virtual unsafe global::System.Collections.Generic.IList<global::Com.Galsazo.One.Reward.Models.StatusBracketModel> Statuses {
			// Metadata.xml XPath method reference: path="/api/package[@name='com.galsazo.one.reward.models']/class[@name='OneRewardConfigModel']/method[@name='getStatuses' and count(parameter)=0]"
			[global::Android.Runtime.Register ("getStatuses", "()Ljava/util/ArrayList;", "GetGetStatusesHandler")]
			get {
				if (id_getStatuses == IntPtr.Zero)
					id_getStatuses = JNIEnv.GetMethodID (class_ref, "getStatuses", "()Ljava/util/ArrayList;");
				// FromJniHandle wraps the returned ArrayList reference as a list of
				// StatusBracketModel, taking over the local reference.
				if (GetType () == ThresholdType)
					return global::Android.Runtime.JavaList<global::Com.Galsazo.One.Reward.Models.StatusBracketModel>.FromJniHandle (JNIEnv.CallObjectMethod (Handle, id_getStatuses), JniHandleOwnership.TransferLocalRef);
				else
					return global::Android.Runtime.JavaList<global::Com.Galsazo.One.Reward.Models.StatusBracketModel>.FromJniHandle (JNIEnv.CallNonvirtualObjectMethod (Handle, ThresholdClass, JNIEnv.GetMethodID (ThresholdClass, "getStatuses", "()Ljava/util/ArrayList;")), JniHandleOwnership.TransferLocalRef);
			}
		}

#pragma warning disable 0169
		/// <summary>
		/// Delegate for getTrApiKey; follows the same string pattern as CdnWebsiteUrl.
		/// </summary>
		static Delegate cb_getTrApiKey;
#pragma warning restore 0169

		static Delegate GetGetTrApiKeyHandler ()
		{
			if (cb_getTrApiKey == null)
				cb_getTrApiKey = JNINativeWrapper.CreateDelegate ((Func<IntPtr, IntPtr, IntPtr>) n_GetTrApiKey);
			return cb_getTrApiKey;
		}

		static IntPtr n_GetTrApiKey (IntPtr jnienv, IntPtr native__this)
		{
			global::Com.Galsazo.One.Reward.Models.OneRewardConfigModel __this = global::Java.Lang.Object.GetObject<global::Com.Galsazo.One.Reward.Models.OneRewardConfigModel> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			// The property's string is passed back to Java as a new Java string local reference.
			return JNIEnv.NewString (__this.TrApiKey);
		}

		static IntPtr id_getTrApiKey;
		public virtual unsafe string TrApiKey {
			// Metadata.xml XPath method reference: path="/api/package[@name='com.galsazo.one.reward.models']/class[@name='OneRewardConfigModel']/method[@name='getTrApiKey' and count(parameter)=0]"
			[global::Android.Runtime.Register ("getTrApiKey", "()Ljava/lang/String;", "GetGetTrApiKeyHandler")]
			get {
				if (id_getTrApiKey == IntPtr.Zero)
					id_getTrApiKey = JNIEnv.GetMethodID (class_ref, "getTrApiKey", "()Ljava/lang/String;");
				// GetString converts the Java string to a .NET string and takes over the local
				// reference.
				if (GetType () == ThresholdType)
					return JNIEnv.GetString (JNIEnv.CallObjectMethod (Handle, id_getTrApiKey), JniHandleOwnership.TransferLocalRef);
				else
					return JNIEnv.GetString (JNIEnv.CallNonvirtualObjectMethod (Handle, ThresholdClass, JNIEnv.GetMethodID (ThresholdClass, "getTrApiKey", "()Ljava/lang/String;")), JniHandleOwnership.TransferLocalRef);
			}
		}

#pragma warning disable 0169
		/// <summary>
		/// Delegate for getTrUrl, another string getter.
		/// </summary>
		static Delegate cb_getTrUrl;
#pragma warning restore 0169

		static Delegate GetGetTrUrlHandler ()
		{
			if (cb_getTrUrl == null)
				cb_getTrUrl = JNINativeWrapper.CreateDelegate ((Func<IntPtr, IntPtr, IntPtr>) n_GetTrUrl);
			return cb_getTrUrl;
		}

		static IntPtr n_GetTrUrl (IntPtr jnienv, IntPtr native__this)
		{
			global::Com.Galsazo.One.Reward.Models.OneRewardConfigModel __this = global::Java.Lang.Object.GetObject<global::Com.Galsazo.One.Reward.Models.OneRewardConfigModel> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			// Same conversion as the other string callbacks: the .NET string becomes a Java string
			// local reference.
			return JNIEnv.NewString (__this.TrUrl);
		}

		static IntPtr id_getTrUrl;
		public virtual unsafe string TrUrl {
			// Metadata.xml XPath method reference: path="/api/package[@name='com.galsazo.one.reward.models']/class[@name='OneRewardConfigModel']/method[@name='getTrUrl' and count(parameter)=0]"
			[global::Android.Runtime.Register ("getTrUrl", "()Ljava/lang/String;", "GetGetTrUrlHandler")]
			get {
				if (id_getTrUrl == IntPtr.Zero)
					id_getTrUrl = JNIEnv.GetMethodID (class_ref, "getTrUrl", "()Ljava/lang/String;");
				// Uses the same two-way dispatch as the other string getters, keyed on whether
				// GetType() equals ThresholdType.
				if (GetType () == ThresholdType)
					return JNIEnv.GetString (JNIEnv.CallObjectMethod (Handle, id_getTrUrl), JniHandleOwnership.TransferLocalRef);
				else
					return JNIEnv.GetString (JNIEnv.CallNonvirtualObjectMethod (Handle, ThresholdClass, JNIEnv.GetMethodID (ThresholdClass, "getTrUrl", "()Ljava/lang/String;")), JniHandleOwnership.TransferLocalRef);
			}
		}

#pragma warning disable 0169
		/// <summary>
		/// Delegate for getTrVersion, the last string getter in this type.
		/// </summary>
		static Delegate cb_getTrVersion;
#pragma warning restore 0169

		static Delegate GetGetTrVersionHandler ()
		{
			if (cb_getTrVersion == null)
				cb_getTrVersion = JNINativeWrapper.CreateDelegate ((Func<IntPtr, IntPtr, IntPtr>) n_GetTrVersion);
			return cb_getTrVersion;
		}

		static IntPtr n_GetTrVersion (IntPtr jnienv, IntPtr native__this)
		{
			global::Com.Galsazo.One.Reward.Models.OneRewardConfigModel __this = global::Java.Lang.Object.GetObject<global::Com.Galsazo.One.Reward.Models.OneRewardConfigModel> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			// Returns TrVersion to Java as a new Java string local reference, so an override's
			// value reaches Java callers.
			return JNIEnv.NewString (__this.TrVersion);
		}

		static IntPtr id_getTrVersion;
		public virtual unsafe string TrVersion {
			// Metadata.xml XPath method reference: path="/api/package[@name='com.galsazo.one.reward.models']/class[@name='OneRewardConfigModel']/method[@name='getTrVersion' and count(parameter)=0]"
			[global::Android.Runtime.Register ("getTrVersion", "()Ljava/lang/String;", "GetGetTrVersionHandler")]
			get {
				if (id_getTrVersion == IntPtr.Zero)
					id_getTrVersion = JNIEnv.GetMethodID (class_ref, "getTrVersion", "()Ljava/lang/String;");
				// As in every getter, only the virtual branch reuses the cached ID; the
				// non-virtual branch looks up the method again on each read.
				if (GetType () == ThresholdType)
					return JNIEnv.GetString (JNIEnv.CallObjectMethod (Handle, id_getTrVersion), JniHandleOwnership.TransferLocalRef);
				else
					return JNIEnv.GetString (JNIEnv.CallNonvirtualObjectMethod (Handle, ThresholdClass, JNIEnv.GetMethodID (ThresholdClass, "getTrVersion", "()Ljava/lang/String;")), JniHandleOwnership.TransferLocalRef);
			}
		}

	}
}
