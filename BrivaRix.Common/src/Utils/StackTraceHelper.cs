/*
 * Captures the calling thread's stack and returns each frame's text on its own line.
 */
using System;
using System.Diagnostics;
using System.Linq;

namespace BrivaRix.Common.Utils
{
    public static class StackTraceHelper
    {
        public static String GetStackTraceFast()
        {
            var stackTrace = new StackTrace();
            var frames = stackTrace.GetFrames();
            return String.Join("\n", frames.ToList());
        }
    }
}
