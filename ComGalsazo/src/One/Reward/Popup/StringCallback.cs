using System;
using Android.Runtime;

namespace Com.Galsazo.One.Reward.Popup
{
	// Metadata.xml XPath interface reference: path="/api/package[@name='com.galsazo.one.reward.popup']/interface[@name='StringCallback']"
	[global::Android.Runtime.Register ("com/galsazo/one/reward/popup/StringCallback", DoNotGenerateAcw=true)]
	public partial interface IStringCallback : global::Java.Lang.IObject {
		
		// Metadata.xml XPath method reference: path="/api/package[@name='com.galsazo.one.reward.popup']/interface[@name='StringCallback']/method[@name='pass' and count(parameter)=1 and parameter[1][@type='java.lang.String']]"
		[global::Android.Runtime.Register ("pass", "(Ljava/lang/String;)V", "GetPass_Ljava_lang_String_Handler:Com.Galsazo.One.Reward.Popup.IStringCallbackInvoker, Android.OneReward")]
		void Pass (string p0);
	}
}
