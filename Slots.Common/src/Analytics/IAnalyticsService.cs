/*
 * Contract for the analytics backend. Timings, screens and social actions are logged by name
 * strings, events through AnalyticsEvent, and failures as a message or an exception, with fatal
 * ones kept apart.
 */
using System;

namespace Slots.Common.Analytics
{
    /// <summary>
    /// The analytics backend of the platform (screens, events, timings, errors).
    /// </summary>
    public interface IAnalyticsService
    {
        void LogTiming(TimeSpan time, string category, string variable, string label);

        void LogError(string message);

        void LogException(Exception ex);

        void LogFatalException(Exception ex);

        void LogScreen(string screen);

        /// <summary>
        /// The three overloads log the same event with nothing else, with a label, or with a label
        /// and an integer value.
        /// </summary>
        void LogEvent(AnalyticsEvent aEvent);

        void LogEvent(AnalyticsEvent aEvent, string label);

        void LogEvent(AnalyticsEvent aEvent, string label, int value);

        void LogSocial(AnalyticsEvent aEvent, string target);

        void SetVariable(int index, string value);

        void ReportUserAgent();
    }
}
