// A plain stand-in of the Android API (no Android runs here): one screen of the app. The host
// (Instrumentation) attaches it to its context and calls its lifecycle.
using Android.Content;
using Android.OS;
using Android.Views;

namespace Android.App
{
    public class Activity : ContextWrapper
    {
        private readonly Window _window = new Window();

        public Activity()
        {
        }

        protected Activity(System.IntPtr javaReference, Android.Runtime.JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }

        public Intent Intent { get; set; }

        public Application Application { get; private set; }

        public Window Window
        {
            get { return _window; }
        }

        public bool IsFinishing { get; private set; }

        internal void Attach(Context context, Application application, Intent intent)
        {
            Attach(context);
            Application = application;
            Intent = intent;
        }

        public void SetContentView(View view)
        {
            // The given view itself becomes the decor view, whereas Android places a content view
            // inside the window's own decor view.
            _window.DecorView = view;
        }

        /// <summary>
        /// The started activity's result comes back through OnActivityResult with this code.
        /// </summary>
        public void StartActivityForResult(Intent intent, int requestCode)
        {
            var impl = BaseContext as ContextImpl;
            if (impl != null)
            {
                impl.StartActivity(intent, this, requestCode);
            }
            else
            {
                StartActivity(intent);
            }
        }

        public virtual void Finish()
        {
            // Only marks the activity as finishing; unlike Android, which goes on to pause, stop
            // and destroy it, no lifecycle callback runs here.
            IsFinishing = true;
        }

        protected virtual void OnCreate(Bundle savedInstanceState)
        {
        }

        protected virtual void OnStart()
        {
        }

        protected virtual void OnResume()
        {
        }

        protected virtual void OnPause()
        {
        }

        protected virtual void OnStop()
        {
        }

        protected virtual void OnDestroy()
        {
        }

        protected virtual void OnNewIntent(Intent intent)
        {
        }

        protected virtual void OnActivityResult(int requestCode, Result resultCode, Intent data)
        {
        }

        public virtual void OnBackPressed()
        {
            Finish();
        }

        public virtual void OnWindowFocusChanged(bool hasFocus)
        {
        }

        internal void PerformCreate(Bundle bundle)
        {
            OnCreate(bundle);
        }

        internal void PerformStart()
        {
            OnStart();
        }

        internal void PerformResume()
        {
            OnResume();
        }

        internal void PerformPause()
        {
            OnPause();
        }

        internal void PerformStop()
        {
            OnStop();
        }

        internal void PerformDestroy()
        {
            OnDestroy();
        }

        internal void PerformActivityResult(int requestCode, Result resultCode, Intent data)
        {
            OnActivityResult(requestCode, resultCode, data);
        }
    }
}
