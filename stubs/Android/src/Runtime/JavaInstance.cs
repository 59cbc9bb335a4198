// A plain stand-in of the JNI runtime (no Java runs here): an object on the Java side. The JNI stand-in
// makes one for each object a binding creates; a Java class it can give (JNIEnv's class path) is a
// subclass of it, whose methods marked [Register(name, signature, "")] are that class's Java methods.
using System;

namespace Android.Runtime
{
    public class JavaInstance
    {
        public IntPtr Class { get; internal set; }

        public IntPtr Handle { get; internal set; }

        /// <summary>
        /// this.name(args) as Java calls it: virtually, so a managed subclass's override runs.
        /// </summary>
        protected void CallVoidMethod(string name, string signature, params object[] args)
        {
            JNIEnv.CallVoidMethod(Handle, JNIEnv.GetMethodID(Class, name, signature), Array.ConvertAll(args, a => new JValue(JNIEnv.ToHandle(a))));
        }
    }
}
