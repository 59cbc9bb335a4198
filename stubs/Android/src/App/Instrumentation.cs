// A plain stand-in of the Android API (no Android runs here): what the OS does to create the app's
// objects and call their lifecycle; the host program calls it as Android would.
using System;
using Android.Content;
using Android.OS;
using Android.Runtime;

namespace Android.App
{
    public class Instrumentation : Java.Lang.Object
    {
        /// <summary>
        /// Creates the application through its JNI constructor when it has one, as Xamarin does, and
        /// attaches it to its context.
        /// </summary>
        public Application NewApplication(Type type, Context context)
        {
            var jniCtor = type.GetConstructor(new[] { typeof(IntPtr), typeof(JniHandleOwnership) });
            var application = jniCtor != null
                ? (Application)jniCtor.Invoke(new object[] { IntPtr.Zero, JniHandleOwnership.DoNotTransfer })
                : (Application)Activator.CreateInstance(type);
            application.Attach(context);
            var impl = context as ContextImpl;
            if (impl != null)
            {
                impl.Application = application;
            }
            return application;
        }

        public void CallApplicationOnCreate(Application application)
        {
            application.OnCreate();
        }

        public Activity NewActivity(Type type, Context context, Application application, Intent intent)
        {
            var activity = (Activity)Activator.CreateInstance(type);
            activity.Attach(context, application, intent);
            return activity;
        }

        public void CallActivityOnCreate(Activity activity, Bundle icicle)
        {
            activity.PerformCreate(icicle);
        }

        public void CallActivityOnStart(Activity activity)
        {
            activity.PerformStart();
        }

        public void CallActivityOnResume(Activity activity)
        {
            activity.PerformResume();
            activity.OnWindowFocusChanged(true);
        }

        public void CallActivityOnPause(Activity activity)
        {
            activity.OnWindowFocusChanged(false);
            activity.PerformPause();
        }

        public void CallActivityOnStop(Activity activity)
        {
            activity.PerformStop();
        }

        public void CallActivityOnDestroy(Activity activity)
        {
            activity.PerformDestroy();
        }
    }
}
