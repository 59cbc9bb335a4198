/*
 * Reads the file targets out of an XLog configuration by reflection, through its declared
 * TargetConfigs field and each entry's declared Target field.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using XLog;

namespace Core.Log
{
    public static class LogExtensions
    {
        public static IEnumerable<IFileTarget> GetFileTargets(this LogConfig @this)
        {
            try
            {
                // The TargetConfigs read and cast run here, but Select is lazy. Errors reading an
                // entry's Target field surface only when the caller enumerates, outside this
                // catch.
                return ((IEnumerable<object>)typeof(LogConfig)
                       .GetTypeInfo()
                       .GetDeclaredField("TargetConfigs")
                       .GetValue(@this))
                       .Select(c => c.GetType()
                                     .GetTypeInfo()
                                     .GetDeclaredField("Target")
                                     .GetValue(c))
                       .OfType<IFileTarget>();
            }
            catch
            {
                // A missing or unreadable TargetConfigs field gives no targets instead of an
                // exception.
                return Enumerable.Empty<IFileTarget>();
            }
        }
    }
}
