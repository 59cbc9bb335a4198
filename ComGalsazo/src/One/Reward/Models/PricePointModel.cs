/*
 * Gives the Java price point class a C# type through JNI, with no members of its own: it only
 * wraps an existing Java reference, whose ownership the transfer argument states.
 */
using System;
using Android.Runtime;

namespace Com.Galsazo.One.Reward.Models
{
	[Register ("com/galsazo/one/reward/models/PricePointModel", DoNotGenerateAcw = true)]
	public class PricePointModel : Java.Lang.Object
	{
		internal static IntPtr java_class_handle;
		internal static IntPtr class_ref {
			get { return JNIEnv.FindClass ("com/galsazo/one/reward/models/PricePointModel", ref java_class_handle); }
		}

		protected override IntPtr ThresholdClass {
			get { return class_ref; }
		}

		protected override Type ThresholdType {
			get { return typeof (PricePointModel); }
		}

		protected PricePointModel (IntPtr javaReference, JniHandleOwnership transfer)
			: base (javaReference, transfer)
		{
		}
	}
}
