// A plain stand-in of the JNI runtime (no Android runs here, and no Java): it gives only the Java
// classes of its class path below, each a stand-in class of its own (its file says what it stands
// for); looking up any other throws NoClassDefFoundError, as a JVM does for a class it does not have,
// so a binding of such a class fails at its first use. Handles index a table of managed values
// (strings, arrays, lists, objects and their fields) that round-trip through it. A call of a Java
// method runs the method of the class path's class (a virtual one reaches a managed subclass's
// override first, as its Java callable wrapper calls back into it); on any other object it runs no code.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace Android.Runtime
{
    public static class JNIEnv
    {
        private static readonly object Lock = new object();
        private static readonly Dictionary<IntPtr, object> Values = new Dictionary<IntPtr, object>();
        private static readonly Dictionary<string, IntPtr> Members = new Dictionary<string, IntPtr>();
        private static readonly Dictionary<KeyValuePair<IntPtr, IntPtr>, IntPtr> Fields = new Dictionary<KeyValuePair<IntPtr, IntPtr>, IntPtr>();
        private static readonly Dictionary<IntPtr, KeyValuePair<string, string>> MemberNames = new Dictionary<IntPtr, KeyValuePair<string, string>>();
        private static readonly Dictionary<string, IntPtr> Classes = new Dictionary<string, IntPtr>();
        private static readonly Dictionary<IntPtr, Type> ClassTypes = new Dictionary<IntPtr, Type>();
        private static long _next;

        /// <summary>
        /// The Java classes this runtime gives, by JNI name: the Galsazo reward SDK's classes that its
        /// binding (ComGalsazo) calls, loaded from their stand-in's assembly on first use.
        /// </summary>
        private static readonly Dictionary<string, string> ClassPath = new Dictionary<string, string>
        {
            { "com/galsazo/one/reward/OneReward", "OneRewardSdk.OneReward, OneRewardSdk" },
            { "com/galsazo/one/reward/OneRewardResponseData", "OneRewardSdk.OneRewardResponseData, OneRewardSdk" },
            { "com/galsazo/one/reward/ExchangeRate", "OneRewardSdk.ExchangeRate, OneRewardSdk" },
            { "com/galsazo/one/reward/models/StatusModel", "OneRewardSdk.StatusModel, OneRewardSdk" },
            { "com/galsazo/events/Event", "OneRewardSdk.Event, OneRewardSdk" }
        };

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
            lock (Lock)
            {
                IntPtr jclass;
                if (!Classes.TryGetValue(className, out jclass))
                {
                    string typeName;
                    if (!ClassPath.TryGetValue(className, out typeName))
                    {
                        throw new Java.Lang.NoClassDefFoundError(className);
                    }
                    jclass = new IntPtr(++_next);
                    ClassTypes.Add(jclass, Type.GetType(typeName, true));
                    Classes.Add(className, jclass);
                }
                return jclass;
            }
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
                    MemberNames.Add(id, new KeyValuePair<string, string>(name, signature));
                }
                return id;
            }
        }

        /// <summary>
        /// Nothing is looked up here. Any name and signature gives an ID, the same one again for
        /// the same class, name and signature. JNI instead throws NoSuchMethodError for a method
        /// the class does not have.
        /// </summary>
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
                if (value != null && !(value is JavaInstance))
                {
                    Values.Remove(jobject);
                }
            }
        }

        /// <summary>
        /// JNI frees just the global reference, but here it is the same handle as the local one
        /// (see NewGlobalRef). Deleting it therefore drops a string, array or list that the local
        /// handle also names; an object's entry stays.
        /// </summary>
        public static void DeleteGlobalRef(IntPtr jobject)
        {
            DeleteLocalRef(jobject);
        }

        /// <summary>
        /// JNI's NewGlobalRef makes a new reference, but this stub hands back the same handle, so
        /// the global and local references share one table entry.
        /// </summary>
        public static IntPtr NewGlobalRef(IntPtr jobject)
        {
            return jobject;
        }

        public static IntPtr GetObjectClass(IntPtr jobject)
        {
            var instance = GetValue(jobject, JniHandleOwnership.DoNotTransfer) as JavaInstance;
            // Only a JavaInstance has a class here, so a string, array or list gives zero. JNI
            // returns the class of any non-null object, such as java.lang.String.
            return instance != null ? instance.Class : IntPtr.Zero;
        }

        public static bool IsInstanceOf(IntPtr jobject, IntPtr jclass)
        {
            // Only the object's exact class matches, so a superclass or an implemented interface
            // gives false, and so does a null object. JNI's IsInstanceOf is true for all of these.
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
        /// The handle a value is passed to Java by: a Java object's own, a string or a managed object
        /// with no Java peer a new one.
        /// </summary>
        internal static IntPtr ToHandle(object value)
        {
            var instance = value as JavaInstance;
            var peer = value as IJavaObject;
            if (instance != null && instance.Handle == IntPtr.Zero)
            {
                instance.Handle = NewLocalRef(instance);
            }
            return instance != null ? instance.Handle : peer != null && peer.Handle != IntPtr.Zero ? peer.Handle
                : value == null ? IntPtr.Zero : NewLocalRef(value);
        }

        /// <summary>
        /// A managed subclass's Java peer class (its Java callable wrapper) extends the Java class of
        /// its nearest bound base; with none, it is named after the managed type.
        /// </summary>
        public static IntPtr StartCreateInstance(Type type, string jniCtorSignature, params JValue[] constructorParameters)
        {
            var bound = type;
            while (bound != null && !IsBound(bound))
            {
                bound = bound.BaseType;
            }
            return StartCreateInstance(FindClass(bound != null ? bound.GetCustomAttribute<RegisterAttribute>(false).Name : type.FullName.Replace('.', '/')), IntPtr.Zero);
        }

        /// <summary>
        /// A binding of a Java class (its Java class exists already), not a managed type.
        /// </summary>
        private static bool IsBound(Type type)
        {
            var register = type.GetCustomAttribute<RegisterAttribute>(false);
            return register != null && register.DoNotGenerateAcw;
        }

        public static unsafe IntPtr StartCreateInstance(Type type, string jniCtorSignature, JValue* constructorParameters)
        {
            return StartCreateInstance(type, jniCtorSignature);
        }

        /// <summary>
        /// An object of a class-path class is its stand-in class's; any other only knows its class.
        /// </summary>
        public static IntPtr StartCreateInstance(IntPtr jclass, IntPtr constructorId, params JValue[] constructorParameters)
        {
            var type = ClassType(jclass);
            var instance = type != null ? (JavaInstance)Activator.CreateInstance(type) : new JavaInstance();
            instance.Class = jclass;
            return ToHandle(instance);
        }

        private static Type ClassType(IntPtr jclass)
        {
            lock (Lock)
            {
                Type type;
                return ClassTypes.TryGetValue(jclass, out type) ? type : null;
            }
        }

        public static unsafe IntPtr StartCreateInstance(IntPtr jclass, IntPtr constructorId, JValue* constructorParameters)
        {
            return StartCreateInstance(jclass, constructorId);
        }

        /// <summary>
        /// The Java constructor ran in StartCreateInstance (a class-path class's parameterless one) or
        /// there is none.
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

        #region calls of Java methods: a class-path class's method, else no Java code runs

        // The forms taking a JValue pointer (no class-path binding calls them) and the static calls run
        // no Java code.

        public static unsafe void CallVoidMethod(IntPtr jobject, IntPtr jmethod, JValue* parms)
        {
        }

        public static void CallVoidMethod(IntPtr jobject, IntPtr jmethod, params JValue[] parms)
        {
            Call(jobject, IntPtr.Zero, jmethod, parms);
        }

        public static unsafe void CallNonvirtualVoidMethod(IntPtr jobject, IntPtr jclass, IntPtr jmethod, JValue* parms)
        {
        }

        public static void CallNonvirtualVoidMethod(IntPtr jobject, IntPtr jclass, IntPtr jmethod, params JValue[] parms)
        {
            Call(jobject, jclass, jmethod, parms);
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
            return Convert.ToBoolean(Call(jobject, IntPtr.Zero, jmethod, parms) ?? 0);
        }

        public static unsafe bool CallNonvirtualBooleanMethod(IntPtr jobject, IntPtr jclass, IntPtr jmethod, JValue* parms)
        {
            return false;
        }

        public static bool CallNonvirtualBooleanMethod(IntPtr jobject, IntPtr jclass, IntPtr jmethod, params JValue[] parms)
        {
            return Convert.ToBoolean(Call(jobject, jclass, jmethod, parms) ?? 0);
        }

        public static unsafe int CallIntMethod(IntPtr jobject, IntPtr jmethod, JValue* parms)
        {
            return 0;
        }

        public static int CallIntMethod(IntPtr jobject, IntPtr jmethod, params JValue[] parms)
        {
            return Convert.ToInt32(Call(jobject, IntPtr.Zero, jmethod, parms) ?? 0);
        }

        public static unsafe int CallNonvirtualIntMethod(IntPtr jobject, IntPtr jclass, IntPtr jmethod, JValue* parms)
        {
            return 0;
        }

        public static int CallNonvirtualIntMethod(IntPtr jobject, IntPtr jclass, IntPtr jmethod, params JValue[] parms)
        {
            return Convert.ToInt32(Call(jobject, jclass, jmethod, parms) ?? 0);
        }

        public static unsafe long CallLongMethod(IntPtr jobject, IntPtr jmethod, JValue* parms)
        {
            return 0;
        }

        public static long CallLongMethod(IntPtr jobject, IntPtr jmethod, params JValue[] parms)
        {
            return Convert.ToInt64(Call(jobject, IntPtr.Zero, jmethod, parms) ?? 0);
        }

        public static unsafe long CallNonvirtualLongMethod(IntPtr jobject, IntPtr jclass, IntPtr jmethod, JValue* parms)
        {
            return 0;
        }

        public static long CallNonvirtualLongMethod(IntPtr jobject, IntPtr jclass, IntPtr jmethod, params JValue[] parms)
        {
            return Convert.ToInt64(Call(jobject, jclass, jmethod, parms) ?? 0);
        }

        public static unsafe float CallFloatMethod(IntPtr jobject, IntPtr jmethod, JValue* parms)
        {
            return 0;
        }

        public static float CallFloatMethod(IntPtr jobject, IntPtr jmethod, params JValue[] parms)
        {
            return Convert.ToSingle(Call(jobject, IntPtr.Zero, jmethod, parms) ?? 0);
        }

        public static unsafe float CallNonvirtualFloatMethod(IntPtr jobject, IntPtr jclass, IntPtr jmethod, JValue* parms)
        {
            return 0;
        }

        public static float CallNonvirtualFloatMethod(IntPtr jobject, IntPtr jclass, IntPtr jmethod, params JValue[] parms)
        {
            return Convert.ToSingle(Call(jobject, jclass, jmethod, parms) ?? 0);
        }

        public static unsafe IntPtr CallObjectMethod(IntPtr jobject, IntPtr jmethod, JValue* parms)
        {
            return IntPtr.Zero;
        }

        public static IntPtr CallObjectMethod(IntPtr jobject, IntPtr jmethod, params JValue[] parms)
        {
            return ToHandle(Call(jobject, IntPtr.Zero, jmethod, parms));
        }

        public static unsafe IntPtr CallNonvirtualObjectMethod(IntPtr jobject, IntPtr jclass, IntPtr jmethod, JValue* parms)
        {
            return IntPtr.Zero;
        }

        public static IntPtr CallNonvirtualObjectMethod(IntPtr jobject, IntPtr jclass, IntPtr jmethod, params JValue[] parms)
        {
            return ToHandle(Call(jobject, jclass, jmethod, parms));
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

        /// <summary>
        /// The method of jmethod (a virtual call when jclass is zero) on the object, with the
        /// arguments and result as managed values.
        /// </summary>
        private static object Call(IntPtr jobject, IntPtr jclass, IntPtr jmethod, JValue[] parms)
        {
            KeyValuePair<string, string> member;
            lock (Lock)
            {
                if (!MemberNames.TryGetValue(jmethod, out member))
                {
                    return null;
                }
            }
            if (jclass == IntPtr.Zero)
            {
                var peer = Java.Lang.Object.PeerOf(jobject);
                var managed = peer != null ? Override(peer.GetType(), member.Key, member.Value) : null;
                if (managed != null)
                {
                    return Invoke(managed, peer, parms);
                }
            }
            var instance = GetValue(jobject, JniHandleOwnership.DoNotTransfer) as JavaInstance;
            var type = ClassType(jclass) ?? (instance != null ? instance.GetType() : null);
            var method = type != null ? Registered(type, member.Key, member.Value) : null;
            return method != null && instance != null ? Invoke(method, instance, parms) : null;
        }

        /// <summary>
        /// The method of the type (or its bases) that stands for the Java method.
        /// </summary>
        private static MethodInfo Registered(Type type, string name, string signature)
        {
            for (; type != null; type = type.BaseType)
            {
                foreach (var method in type.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    var register = method.GetCustomAttribute<RegisterAttribute>(false);
                    if (register != null && register.Name == name && register.Signature == signature)
                    {
                        return method;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// A managed type's override of the bound method that stands for the Java method, or null.
        /// </summary>
        private static MethodInfo Override(Type type, string name, string signature)
        {
            var bound = Registered(type, name, signature);
            if (bound == null)
            {
                return null;
            }
            var method = type.GetMethod(bound.Name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null,
                Array.ConvertAll(bound.GetParameters(), p => p.ParameterType), null);
            return method != null && method.DeclaringType != bound.DeclaringType && !IsBound(method.DeclaringType) ? method : null;
        }

        private static object Invoke(MethodInfo method, object target, JValue[] parms)
        {
            var parameters = method.GetParameters();
            var args = new object[parameters.Length];
            for (int i = 0; i < args.Length; i++)
            {
                var value = parms != null && i < parms.Length ? parms[i].Value : 0;
                var type = parameters[i].ParameterType;
                args[i] = type == typeof(bool) ? value != 0
                    : type == typeof(int) ? (int)value
                    : type == typeof(long) ? value
                    : type == typeof(float) ? BitConverter.Int32BitsToSingle((int)value)
                    : typeof(IJavaObject).IsAssignableFrom(type) ? Java.Lang.Object.GetObject(new IntPtr(value), type)
                    : GetValue(new IntPtr(value), JniHandleOwnership.DoNotTransfer);
            }
            try
            {
                return method.Invoke(target, args);
            }
            catch (TargetInvocationException e)
            {
                System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(e.InnerException).Throw();
                throw;
            }
        }
    }
}
