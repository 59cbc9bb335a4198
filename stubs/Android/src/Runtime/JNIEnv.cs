// A plain stand-in of the JNI runtime (no Android runs here, and no Java): no Java class is loaded,
// so looking one up throws NoClassDefFoundError, as a JVM does for a class it does not have; a
// binding of a Java class thus fails at its first use. Handles index a table of managed values
// (strings, arrays, lists, objects and their fields) that round-trip through it; a call of a Java
// method reaches no Java code.
using System;
using System.Collections.Generic;

namespace Android.Runtime
{
    public static class JNIEnv
    {
        private static readonly object Lock = new object();
        private static readonly Dictionary<IntPtr, object> Values = new Dictionary<IntPtr, object>();
        private static readonly Dictionary<string, IntPtr> Members = new Dictionary<string, IntPtr>();
        private static readonly Dictionary<KeyValuePair<IntPtr, IntPtr>, IntPtr> Fields = new Dictionary<KeyValuePair<IntPtr, IntPtr>, IntPtr>();
        private static long _next;

        /// <summary>
        /// An object made by StartCreateInstance: it only knows its class.
        /// </summary>
        private class Instance
        {
            public IntPtr Class;
        }

        internal static IntPtr NewLocalRef(object value)
        {
            lock (Lock)
            {
                var handle = new IntPtr(++_next);
                Values[handle] = value;
                return handle;
            }
        }

        internal static object GetValue(IntPtr handle, JniHandleOwnership transfer)
        {
            if (handle == IntPtr.Zero)
            {
                return null;
            }
            object value;
            lock (Lock)
            {
                Values.TryGetValue(handle, out value);
            }
            if (transfer == JniHandleOwnership.TransferLocalRef)
            {
                DeleteLocalRef(handle);
            }
            return value;
        }

        public static IntPtr FindClass(string className)
        {
            throw new Java.Lang.NoClassDefFoundError(className);
        }

        public static IntPtr FindClass(string className, ref IntPtr cachedJniClassHandle)
        {
            if (cachedJniClassHandle == IntPtr.Zero)
            {
                cachedJniClassHandle = FindClass(className);
            }
            return cachedJniClassHandle;
        }

        private static IntPtr Member(IntPtr jclass, string name, string signature)
        {
            lock (Lock)
            {
                var key = jclass + "." + name + signature;
                IntPtr id;
                if (!Members.TryGetValue(key, out id))
                {
                    id = new IntPtr(++_next);
                    Members.Add(key, id);
                }
                return id;
            }
        }

        public static IntPtr GetMethodID(IntPtr jclass, string name, string signature)
        {
            return Member(jclass, name, signature);
        }

        public static IntPtr GetStaticMethodID(IntPtr jclass, string name, string signature)
        {
            return Member(jclass, name, signature);
        }

        public static IntPtr GetFieldID(IntPtr jclass, string name, string signature)
        {
            return Member(jclass, name, signature);
        }

        public static IntPtr GetStaticFieldID(IntPtr jclass, string name, string signature)
        {
            return Member(jclass, name, signature);
        }

        /// <summary>
        /// A field keeps its own copy of the value's reference, as Java does.
        /// </summary>
        public static void SetField(IntPtr jobject, IntPtr jfieldID, IntPtr value)
        {
            var copy = value == IntPtr.Zero ? IntPtr.Zero : NewLocalRef(GetValue(value, JniHandleOwnership.DoNotTransfer));
            lock (Lock)
            {
                Fields[new KeyValuePair<IntPtr, IntPtr>(jobject, jfieldID)] = copy;
            }
        }

        public static IntPtr GetObjectField(IntPtr jobject, IntPtr jfieldID)
        {
            IntPtr value;
            lock (Lock)
            {
                Fields.TryGetValue(new KeyValuePair<IntPtr, IntPtr>(jobject, jfieldID), out value);
            }
            return value == IntPtr.Zero ? IntPtr.Zero : NewLocalRef(GetValue(value, JniHandleOwnership.DoNotTransfer));
        }

        public static void SetStaticField(IntPtr jclass, IntPtr jfieldID, IntPtr value)
        {
            SetField(jclass, jfieldID, value);
        }

        public static IntPtr GetStaticObjectField(IntPtr jclass, IntPtr jfieldID)
        {
            return GetObjectField(jclass, jfieldID);
        }

        public static IntPtr NewString(string text)
        {
            return text == null ? IntPtr.Zero : NewLocalRef(text);
        }

        public static string GetString(IntPtr value, JniHandleOwnership transfer)
        {
            return GetValue(value, transfer) as string;
        }

        public static IntPtr NewArray<T>(T[] array)
        {
            return array == null ? IntPtr.Zero : NewLocalRef(array.Clone());
        }

        public static Array GetArray(IntPtr arrayPtr, JniHandleOwnership transfer, Type elementType)
        {
            var source = GetValue(arrayPtr, transfer) as Array;
            if (source == null)
            {
                return null;
            }
            var result = Array.CreateInstance(elementType, source.Length);
            Array.Copy(source, result, source.Length);
            return result;
        }

        public static void CopyArray(IntPtr src, Array dest)
        {
            var source = GetValue(src, JniHandleOwnership.DoNotTransfer) as Array;
            if (source != null && dest != null)
            {
                Array.Copy(source, dest, System.Math.Min(source.Length, dest.Length));
            }
        }

        public static void CopyArray(Array src, IntPtr dest)
        {
            var target = GetValue(dest, JniHandleOwnership.DoNotTransfer) as Array;
            if (src != null && target != null)
            {
                Array.Copy(src, target, System.Math.Min(src.Length, target.Length));
            }
        }

        public static void DeleteLocalRef(IntPtr jobject)
        {
            lock (Lock)
            {
                var value = jobject == IntPtr.Zero ? null : (Values.TryGetValue(jobject, out var found) ? found : null);
                // Object handles stay: their wrappers keep using them.
                if (value != null && !(value is Instance))
                {
                    Values.Remove(jobject);
                }
            }
        }

        public static void DeleteGlobalRef(IntPtr jobject)
        {
            DeleteLocalRef(jobject);
        }

        public static IntPtr NewGlobalRef(IntPtr jobject)
        {
            return jobject;
        }

        public static IntPtr GetObjectClass(IntPtr jobject)
        {
            var instance = GetValue(jobject, JniHandleOwnership.DoNotTransfer) as Instance;
            return instance != null ? instance.Class : IntPtr.Zero;
        }

        public static bool IsInstanceOf(IntPtr jobject, IntPtr jclass)
        {
            return jobject != IntPtr.Zero && GetObjectClass(jobject) == jclass;
        }

        /// <summary>
        /// No class is loaded, so no object has a class name.
        /// </summary>
        public static string GetClassNameFromInstance(IntPtr jobject)
        {
            return null;
        }

        public static IntPtr ToLocalJniHandle(IJavaObject value)
        {
            return value == null ? IntPtr.Zero : value.Handle;
        }

        /// <summary>
        /// A managed subclass's Java peer class is named after the managed type.
        /// </summary>
        public static IntPtr StartCreateInstance(Type type, string jniCtorSignature, params JValue[] constructorParameters)
        {
            return StartCreateInstance(FindClass(type.FullName.Replace('.', '/')), IntPtr.Zero);
        }

        public static unsafe IntPtr StartCreateInstance(Type type, string jniCtorSignature, JValue* constructorParameters)
        {
            return StartCreateInstance(type, jniCtorSignature);
        }

        public static IntPtr StartCreateInstance(IntPtr jclass, IntPtr constructorId, params JValue[] constructorParameters)
        {
            return NewLocalRef(new Instance { Class = jclass });
        }

        public static unsafe IntPtr StartCreateInstance(IntPtr jclass, IntPtr constructorId, JValue* constructorParameters)
        {
            return StartCreateInstance(jclass, constructorId);
        }

        /// <summary>
        /// The Java constructor would run here; there is none.
        /// </summary>
        public static void FinishCreateInstance(IntPtr instance, string jniCtorSignature, params JValue[] constructorParameters)
        {
        }

        public static unsafe void FinishCreateInstance(IntPtr instance, string jniCtorSignature, JValue* constructorParameters)
        {
        }

        public static void FinishCreateInstance(IntPtr instance, IntPtr jclass, IntPtr constructorId, params JValue[] constructorParameters)
        {
        }

        public static unsafe void FinishCreateInstance(IntPtr instance, IntPtr jclass, IntPtr constructorId, JValue* constructorParameters)
        {
        }

        #region calls of Java methods: no Java code runs here

        public static unsafe void CallVoidMethod(IntPtr jobject, IntPtr jmethod, JValue* parms)
        {
        }

        public static void CallVoidMethod(IntPtr jobject, IntPtr jmethod, params JValue[] parms)
        {
        }

        public static unsafe void CallNonvirtualVoidMethod(IntPtr jobject, IntPtr jclass, IntPtr jmethod, JValue* parms)
        {
        }

        public static void CallNonvirtualVoidMethod(IntPtr jobject, IntPtr jclass, IntPtr jmethod, params JValue[] parms)
        {
        }

        public static unsafe void CallStaticVoidMethod(IntPtr jclass, IntPtr jmethod, JValue* parms)
        {
        }

        public static void CallStaticVoidMethod(IntPtr jclass, IntPtr jmethod, params JValue[] parms)
        {
        }

        public static unsafe bool CallBooleanMethod(IntPtr jobject, IntPtr jmethod, JValue* parms)
        {
            return false;
        }

        public static bool CallBooleanMethod(IntPtr jobject, IntPtr jmethod, params JValue[] parms)
        {
            return false;
        }

        public static unsafe bool CallNonvirtualBooleanMethod(IntPtr jobject, IntPtr jclass, IntPtr jmethod, JValue* parms)
        {
            return false;
        }

        public static bool CallNonvirtualBooleanMethod(IntPtr jobject, IntPtr jclass, IntPtr jmethod, params JValue[] parms)
        {
            return false;
        }

        public static unsafe int CallIntMethod(IntPtr jobject, IntPtr jmethod, JValue* parms)
        {
            return 0;
        }

        public static int CallIntMethod(IntPtr jobject, IntPtr jmethod, params JValue[] parms)
        {
            return 0;
        }

        public static unsafe int CallNonvirtualIntMethod(IntPtr jobject, IntPtr jclass, IntPtr jmethod, JValue* parms)
        {
            return 0;
        }

        public static int CallNonvirtualIntMethod(IntPtr jobject, IntPtr jclass, IntPtr jmethod, params JValue[] parms)
        {
            return 0;
        }

        public static unsafe long CallLongMethod(IntPtr jobject, IntPtr jmethod, JValue* parms)
        {
            return 0;
        }

        public static long CallLongMethod(IntPtr jobject, IntPtr jmethod, params JValue[] parms)
        {
            return 0;
        }

        public static unsafe long CallNonvirtualLongMethod(IntPtr jobject, IntPtr jclass, IntPtr jmethod, JValue* parms)
        {
            return 0;
        }

        public static long CallNonvirtualLongMethod(IntPtr jobject, IntPtr jclass, IntPtr jmethod, params JValue[] parms)
        {
            return 0;
        }

        public static unsafe float CallFloatMethod(IntPtr jobject, IntPtr jmethod, JValue* parms)
        {
            return 0;
        }

        public static float CallFloatMethod(IntPtr jobject, IntPtr jmethod, params JValue[] parms)
        {
            return 0;
        }

        public static unsafe float CallNonvirtualFloatMethod(IntPtr jobject, IntPtr jclass, IntPtr jmethod, JValue* parms)
        {
            return 0;
        }

        public static float CallNonvirtualFloatMethod(IntPtr jobject, IntPtr jclass, IntPtr jmethod, params JValue[] parms)
        {
            return 0;
        }

        public static unsafe IntPtr CallObjectMethod(IntPtr jobject, IntPtr jmethod, JValue* parms)
        {
            return IntPtr.Zero;
        }

        public static IntPtr CallObjectMethod(IntPtr jobject, IntPtr jmethod, params JValue[] parms)
        {
            return IntPtr.Zero;
        }

        public static unsafe IntPtr CallNonvirtualObjectMethod(IntPtr jobject, IntPtr jclass, IntPtr jmethod, JValue* parms)
        {
            return IntPtr.Zero;
        }

        public static IntPtr CallNonvirtualObjectMethod(IntPtr jobject, IntPtr jclass, IntPtr jmethod, params JValue[] parms)
        {
            return IntPtr.Zero;
        }

        public static unsafe IntPtr CallStaticObjectMethod(IntPtr jclass, IntPtr jmethod, JValue* parms)
        {
            return IntPtr.Zero;
        }

        public static IntPtr CallStaticObjectMethod(IntPtr jclass, IntPtr jmethod, params JValue[] parms)
        {
            return IntPtr.Zero;
        }

        #endregion
    }
}
