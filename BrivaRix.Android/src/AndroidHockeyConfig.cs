/*
 * Holds the crash-reporting app id that AndroidEarlyBootstrapper passes to the crash handler.
 */
namespace BrivaRix.Android
{
    class AndroidHockeyConfig
    {
        private const string HOCKEY_APP_ID_DEV = "YOUR_HOCKEY_APP_ID_DEV";
        private const string HOCKEY_APP_ID_PROD = "YOUR_HOCKEY_APP_ID_PROD";

        public string HockeyAppId { get { return HOCKEY_APP_ID_PROD; } }
    }
}
