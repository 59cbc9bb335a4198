/*
 * Android application class. MainActivity is a settable slot that OneRewardWidget reads to find an
 * activity for its popup.
 */
using System;
using Android.App;
using Android.Runtime;
using BrivaRix.Android.Activities;
using XLog;

namespace BrivaRix.Android
{
    [Application(Name = "com.telrania.wildluckcasino.WildLuckCasinoApplication",
        Label = "Wild Luck Casino",
        Icon = "@drawable/icon")]
    public class MainApplication : Application
    {
      
        /// <summary>
        /// Xamarin.Android calls this constructor to wrap an instance created on the Java side.
        /// </summary>
        public MainApplication (IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }

        public override void OnCreate()
        {
            base.OnCreate();
        }

        public MainActivity MainActivity { get; set; }
    }
}
