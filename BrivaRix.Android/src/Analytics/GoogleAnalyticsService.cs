/*
 * Sends app analytics to one Google Analytics tracker, turning each IAnalyticsService call into a
 * hit built with MapBuilder and sent through that tracker. The constructor reads the tracking id
 * from dynamic config, captures the device user agent once and gets the tracker, which every
 * logging method then shares. The LogEvent overloads chain down to the three-argument form, which
 * fills in an empty label and a value of 0. Exceptions go out as non-fatal through LogError or as
 * fatal through LogFatalException, and ReportUserAgent replays the captured user agent as an event
 * label.
 */
using Android.Content;
using Android.Webkit;
using static BrivaRix.Common.Static;
using Com.Google.Analytics.Tracking.Android;
using Slots.Common.Analytics;
using Slots.Common.Config;
using Boolean = Java.Lang.Boolean;

using System.Diagnostics.CodeAnalysis;
using System;

namespace BrivaRix.Android.Analytics
{
    [SuppressMessage("Microsoft.Maintainability", "CA1053:StaticHolderTypesShouldNotHaveConstructors", Justification = "Android")]
    public class GoogleAnalyticsService : IAnalyticsService
    {
        /// <summary>
        /// Category "Device" and name "UserAgent", sent by ReportUserAgent with the captured user
        /// agent as its label.
        /// </summary>
        private static readonly AnalyticsEvent UserAgent = new AnalyticsEvent("Device", "UserAgent");

        private readonly Tracker _tracker;
        private readonly string _userAgent;

        public GoogleAnalyticsService(Context ctx, DynamicConfig dynamicConfig)
        {
            // The tracking id is read only here, so later config changes do not reach a tracker
            // that already exists.
            var trackingCode = dynamicConfig.GetValueAsString("other:google_ga_tracking_id");
            // The user agent is read from a WebView on the game thread, since WebView needs that
            // thread.
            _userAgent = Dispatcher.ToGameThread(() => new WebView(ctx).Settings.UserAgentString);
            _tracker = GoogleAnalytics.GetInstance(ctx).GetTracker(trackingCode);
        }

        public void LogTiming(TimeSpan time, string category, string variable, string label)
        {
            // Timing is sent in whole milliseconds, so fractions are dropped: 1.9 ms becomes 1.
            _tracker.Send(MapBuilder.CreateTiming(category, new global::Java.Lang.Long((long)time.TotalMilliseconds), variable, label).Build());
        }

        public void LogError(string message)
        {
            // The false flag marks the hit as a non-fatal exception, with the message as its
            // description.
            _tracker.Send(MapBuilder.CreateException(message, new Boolean(false)).Build());
        }

        public void LogException(Exception ex)
        {
            // The full ToString text is sent, including the stack trace and any inner exceptions,
            // as a non-fatal error.
            LogError(ex.ToString());
        }

        public void LogFatalException(Exception ex)
        {
            // Same description as LogException, but the true flag marks the exception as fatal.
            _tracker.Send(MapBuilder.CreateException(ex.ToString(), new Boolean(true)).Build());
        }

        public void LogScreen(string screen)
        {
            // Sets the screen name on the tracker, so it also stays on later hits.
            _tracker.Set("&cd", screen);
            // The app view hit carries the screen name set just above.
            _tracker.Send(MapBuilder.CreateAppView().Build());
        }

        public void LogEvent(AnalyticsEvent aEvent)
        {
            // An empty label is the default.
            LogEvent(aEvent, string.Empty);
        }

        public void LogEvent(AnalyticsEvent aEvent, string label)
        {
            // A value of 0 is the default.
            LogEvent(aEvent, label, 0);
        }

        public void LogEvent(AnalyticsEvent aEvent, string label, int value)
        {
            // The int value is widened into a Java Long, as CreateEvent requires.
            _tracker.Send(MapBuilder.CreateEvent(aEvent.Category, aEvent.Name, label, new global::Java.Lang.Long(value)).Build());
        }

        public void LogSocial(AnalyticsEvent aEvent, string target)
        {
            _tracker.Send(MapBuilder.CreateSocial(aEvent.Category, aEvent.Name, target).Build());
        }

        public void SetVariable(int index, string value)
        {
        }

        public void ReportUserAgent()
        {
            // The user agent was fixed at construction, so repeated calls send the same label.
            LogEvent(UserAgent, _userAgent);
        }
    }
}
