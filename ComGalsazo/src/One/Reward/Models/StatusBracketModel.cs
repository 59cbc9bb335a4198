/*
 * Gives the Java status bracket class a C# type through JNI; with no members of its own, it only
 * wraps an existing Java reference passed to the protected constructor, and the transfer argument
 * says who owns that reference.
 */
using System;
using Android.Runtime;

namespace Com.Galsazo.One.Reward.Models
{
	[Register ("com/galsazo/one/reward/models/StatusBracketModel", DoNotGenerateAcw = true)]
	public class StatusBracketModel : Java.Lang.Object
	{
		internal static IntPtr java_class_handle;
		internal static IntPtr class_ref {
			get { return JNIEnv.FindClass ("com/galsazo/one/reward/models/StatusBracketModel", ref java_class_handle); }
		}

		protected override IntPtr ThresholdClass {
			get { return class_ref; }
		}

		protected override Type ThresholdType {
			get { return typeof (StatusBracketModel); }
		}

		protected StatusBracketModel (IntPtr javaReference, JniHandleOwnership transfer)
			: base (javaReference, transfer)
		{
		}
	}
}
