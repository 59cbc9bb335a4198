// A plain stand-in of the Android API (no Android runs here): the app's process-wide object.
using System;
using Android.Content;
using Android.Runtime;

namespace Android.App
{
    public class Application : ContextWrapper
    {
        private static Context _context;

        public Application()
        {
        }

        public Application(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }

        /// <summary>
        /// The application context of the running app.
        /// </summary>
        public static Context Context
        {
            get { return _context; }
        }

        protected override void AttachBaseContext(Context @base)
        {
            base.AttachBaseContext(@base);
            _context = this;
        }

        public virtual void OnCreate()
        {
        }
    }
}
