// A plain stand-in of the Android API (no Android runs here): a context that hands every call to its base context.
using System;
using System.IO;
using Android.Content.PM;
using Android.Content.Res;
using Android.Runtime;

namespace Android.Content
{
    /// <summary>
    /// Unlike Android's ContextWrapper, which takes its base context in its constructor, this one
    /// starts with none and gets it only through Attach; a second base throws
    /// InvalidOperationException where Android throws IllegalStateException.
    /// </summary>
    public class ContextWrapper : Context
    {
        private Context _base;

        public ContextWrapper()
        {
        }

        public ContextWrapper(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }

        public Context BaseContext
        {
            get { return _base; }
        }

        protected virtual void AttachBaseContext(Context @base)
        {
            if (_base != null)
            {
                throw new InvalidOperationException("Base context already set");
            }
            _base = @base;
        }

        internal void Attach(Context @base)
        {
            AttachBaseContext(@base);
        }

        public override Context ApplicationContext
        {
            get { return _base.ApplicationContext; }
        }

        public override string PackageName
        {
            get { return _base.PackageName; }
        }

        public override PackageManager PackageManager
        {
            get { return _base.PackageManager; }
        }

        public override ContentResolver ContentResolver
        {
            get { return _base.ContentResolver; }
        }

        public override AssetManager Assets
        {
            get { return _base.Assets; }
        }

        public override Resources Resources
        {
            get { return _base.Resources; }
        }

        public override ApplicationInfo ApplicationInfo
        {
            get { return _base.ApplicationInfo; }
        }

        public override ComponentName StartService(Intent service)
        {
            return _base.StartService(service);
        }

        public override DirectoryInfo FilesDir
        {
            get { return _base.FilesDir; }
        }

        public override Java.Lang.Object GetSystemService(string name)
        {
            return _base.GetSystemService(name);
        }

        public override ISharedPreferences GetSharedPreferences(string name, FileCreationMode mode)
        {
            return _base.GetSharedPreferences(name, mode);
        }

        public override Intent RegisterReceiver(BroadcastReceiver receiver, IntentFilter filter)
        {
            return _base.RegisterReceiver(receiver, filter);
        }

        public override void UnregisterReceiver(BroadcastReceiver receiver)
        {
            _base.UnregisterReceiver(receiver);
        }

        public override void SendBroadcast(Intent intent)
        {
            _base.SendBroadcast(intent);
        }

        public override void SendOrderedBroadcast(Intent intent, string receiverPermission)
        {
            _base.SendOrderedBroadcast(intent, receiverPermission);
        }

        public override void StartActivity(Intent intent)
        {
            _base.StartActivity(intent);
        }
    }
}
