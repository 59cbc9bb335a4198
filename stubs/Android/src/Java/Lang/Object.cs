// A plain stand-in of the Android API (no Android runs here): the base of every Java-backed object.
// Its handle indexes the JNIEnv stand-in's table; the object is the handle's managed peer.
using System;
using System.Collections.Generic;
using System.Reflection;
using Android.Runtime;

namespace Java.Lang
{
    public class Object : IJavaObject, IObject, IDisposable
    {
        private static readonly Dictionary<IntPtr, IJavaObject> Peers = new Dictionary<IntPtr, IJavaObject>();

        public Object()
        {
        }

        public Object(IntPtr handle, JniHandleOwnership transfer)
        {
            SetHandle(handle, transfer);
        }

        public IntPtr Handle { get; private set; }

        protected virtual IntPtr ThresholdClass
        {
            get { return IntPtr.Zero; }
        }

        protected virtual Type ThresholdType
        {
            get { return typeof(Object); }
        }

        protected void SetHandle(IntPtr value, JniHandleOwnership transfer)
        {
            Handle = value;
            RegisterPeer(value, this);
        }

        internal static void RegisterPeer(IntPtr handle, IJavaObject peer)
        {
            if (handle != IntPtr.Zero)
            {
                lock (Peers)
                {
                    Peers[handle] = peer;
                }
            }
        }

        internal static IJavaObject PeerOf(IntPtr handle)
        {
            IJavaObject peer;
            lock (Peers)
            {
                Peers.TryGetValue(handle, out peer);
            }
            return peer;
        }

        /// <summary>
        /// The managed peer of a handle, or the managed object the handle stands for; a handle with
        /// neither gets a new wrapper of T (through its (IntPtr, JniHandleOwnership) constructor) when T
        /// is a class.
        /// </summary>
        public static T GetObject<T>(IntPtr handle, JniHandleOwnership transfer) where T : class, IJavaObject
        {
            return GetObject(handle, typeof(T)) as T;
        }

        internal static IJavaObject GetObject(IntPtr handle, Type type)
        {
            if (handle == IntPtr.Zero)
            {
                return null;
            }
            var peer = PeerOf(handle) ?? JNIEnv.GetValue(handle, JniHandleOwnership.DoNotTransfer) as IJavaObject;
            if (peer == null && !type.IsAbstract)
            {
                var ctor = type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null,
                    new[] { typeof(IntPtr), typeof(JniHandleOwnership) }, null);
                peer = ctor != null ? (IJavaObject)ctor.Invoke(new object[] { handle, JniHandleOwnership.DoNotTransfer }) : null;
            }
            return peer;
        }

        public static T GetObject<T>(IntPtr jnienv, IntPtr handle, JniHandleOwnership transfer) where T : class, IJavaObject
        {
            return GetObject<T>(handle, transfer);
        }

        public void Dispose()
        {
            Dispose(true);
        }

        protected virtual void Dispose(bool disposing)
        {
        }
    }
}
