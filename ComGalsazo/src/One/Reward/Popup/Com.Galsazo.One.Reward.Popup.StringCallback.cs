/*
 * Binds the Java interface com/galsazo/one/reward/popup/StringCallback to C#, so its single pass
 * method, which takes a Java string, maps to Pass(string).
 */
using System;
using Java.Interop;

using Android.Runtime;

namespace Com.Galsazo.One.Reward.Popup {
	[global::Android.Runtime.Register ("com/galsazo/one/reward/popup/StringCallback", "", "Com.Galsazo.One.Reward.Popup.IStringCallbackInvoker")]
	public interface IStringCallback : IJavaObject, IDisposable {

		[global::Android.Runtime.Register ("pass", "(Ljava/lang/String;)V", "GetPass_Ljava_lang_String_Handler:Com.Galsazo.One.Reward.Popup.IStringCallbackInvoker, Android.OneReward")]
		void Pass (string p0);
	}
}
