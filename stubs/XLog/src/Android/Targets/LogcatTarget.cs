// A stand-in for the XLog library (no registry serves it): Android's logcat; no Android runs here,
// so each line goes to the console under the given tag.
using System;

namespace XLog.Android.Targets
{
    public class LogcatTarget : Target
    {
        private readonly string _tag;

        public LogcatTarget(IFormatter formatter, string tag) : base(formatter)
        {
            _tag = tag;
        }

        protected override void Write(string line)
        {
            Console.WriteLine(_tag + ": " + line);
        }

        public override void Flush()
        {
            Console.Out.Flush();
        }
    }
}
