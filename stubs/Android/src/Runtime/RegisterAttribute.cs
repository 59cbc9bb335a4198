// A plain stand-in of the Android API (no Android runs here): names the Java class, method or field
// a binding stands for.
using System;

namespace Android.Runtime
{
    [AttributeUsage(AttributeTargets.All, AllowMultiple = false)]
    public sealed class RegisterAttribute : Attribute
    {
        public RegisterAttribute(string name)
        {
            Name = name;
        }

        public RegisterAttribute(string name, string signature, string connector)
        {
            Name = name;
            Signature = signature;
            Connector = connector;
        }

        public string Name { get; private set; }

        public string Signature { get; private set; }

        public string Connector { get; private set; }

        public bool DoNotGenerateAcw { get; set; }
    }
}
