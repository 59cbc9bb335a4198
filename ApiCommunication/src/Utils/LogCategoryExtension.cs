/*
 * Logger extension overloads for each level, Trace to Fatal, that take a LogCategory instead of a
 * raw number. Each casts the category to long and forwards to Logger's own method, passing null
 * when no exception is given.
 */
using System;
using XLog;

namespace ApiCommunication.Utils
{
    public static class LogCategoryExtension
    {
        public static void Trace(this Logger logger, LogCategory category, string message)
        {
            // The cast to long makes the call bind to Logger's instance method rather than back to
            // this extension, because instance methods win and a long does not convert implicitly
            // to LogCategory.
            logger.Trace((long)category, message, null);
        }

        /// <summary>
        /// Same as above with an exception attached; the other levels follow this pair.
        /// </summary>
        public static void Trace(this Logger logger, LogCategory category, string message, Exception ex)
        {
            logger.Trace((long)category, message, ex);
        }

        public static void Info(this Logger logger, LogCategory category, string message)
        {
            logger.Info((long)category, message, null);
        }

        public static void Info(this Logger logger, LogCategory category, string message, Exception ex)
        {
            logger.Info((long)category, message, ex);
        }

        public static void Debug(this Logger logger, LogCategory category, string message)
        {
            logger.Debug((long)category, message, null);
        }

        public static void Debug(this Logger logger, LogCategory category, string message, Exception ex)
        {
            logger.Debug((long)category, message, ex);
        }

        public static void Warn(this Logger logger, LogCategory category, string message)
        {
            logger.Warn((long)category, message, null);
        }

        public static void Warn(this Logger logger, LogCategory category, string message, Exception ex)
        {
            logger.Warn((long)category, message, ex);
        }

        public static void Error(this Logger logger, LogCategory category, string message)
        {
            logger.Error((long)category, message, null);
        }

        public static void Error(this Logger logger, LogCategory category, string message, Exception ex)
        {
            logger.Error((long)category, message, ex);
        }

        /// <summary>
        /// No level check happens in these wrappers; ApiRequestManager tests Log.IsEnabled itself
        /// before costly formatting.
        /// </summary>
        public static void Fatal(this Logger logger, LogCategory category, string message)
        {
            logger.Fatal((long)category, message, null);
        }

        public static void Fatal(this Logger logger, LogCategory category, string message, Exception ex)
        {
            logger.Fatal((long)category, message, ex);
        }
    }
}
