// A plain stand-in of the Java side of the Galsazo reward SDK (com.galsazo.one.reward.OneReward; no
// registry serves it), given to its binding by the JNI stand-in: init fetches the player's record from
// the rewards server it is given (retrieveOneRewardData fetches it again) and dispatches the SDK's
// event to itself, "OneRewardEvent.received" or, when the server has no record, "OneRewardEvent.error";
// a managed subclass's override hears it. getExchangeRate gives the rate in the record. openPopup opens the
// SDK's popup activity, which the host reports.
using System;
using System.Net.Http;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.Runtime;

namespace OneRewardSdk
{
    public class OneReward : JavaInstance
    {
        private const string PopupActivity = "com.galsazo.one.reward.popup.OneRewardPopup";
        private static readonly HttpClient Http = new HttpClient();

        private string _request;
        private volatile OneRewardResponseData _data;

        [Register("init", "(Ljava/lang/String;Ljava/lang/String;Ljava/lang/String;Ljava/lang/String;Ljava/lang/String;Ljava/lang/String;)V", "")]
        public void Init(string url, string appKey, string userId, string sessionId, string currency, string platform)
        {
            _request = url + (url != null && url.Contains("?") ? "&" : "?") + "app_key=" + Uri.EscapeDataString(appKey ?? string.Empty)
                + "&user_id=" + Uri.EscapeDataString(userId ?? string.Empty) + "&session_id=" + Uri.EscapeDataString(sessionId ?? string.Empty)
                + "&currency=" + Uri.EscapeDataString(currency ?? string.Empty) + "&platform=" + Uri.EscapeDataString(platform ?? string.Empty);
            RetrieveOneRewardData();
        }

        /// <summary>
        /// Fetches the record off the caller's thread; the event is dispatched from there.
        /// </summary>
        [Register("retrieveOneRewardData", "()V", "")]
        public void RetrieveOneRewardData()
        {
            var request = _request;
            Task.Run(async () =>
            {
                string type;
                try
                {
                    using (var response = await Http.GetAsync(request))
                    {
                        response.EnsureSuccessStatusCode();
                        _data = new OneRewardResponseData(await response.Content.ReadAsStringAsync());
                        type = "OneRewardEvent.received";
                    }
                }
                catch (Exception)
                {
                    type = "OneRewardEvent.error";
                }
                CallVoidMethod("dispatchEvent", "(Lcom/galsazo/events/Event;)V", new Event(type));
            });
        }

        [Register("getOneRewardResponseData", "()Lcom/galsazo/one/reward/OneRewardResponseData;", "")]
        public OneRewardResponseData GetOneRewardResponseData()
        {
            return _data;
        }

        /// <summary>
        /// The rate in the record last fetched; none before a record arrives.
        /// </summary>
        [Register("getExchangeRate", "()Lcom/galsazo/one/reward/ExchangeRate;", "")]
        public ExchangeRate GetExchangeRate()
        {
            var data = _data;
            return data != null ? data.ExchangeRate : null;
        }

        /// <summary>
        /// The SDK hands an event to the listeners added to it; its binding's callers add none.
        /// </summary>
        [Register("dispatchEvent", "(Lcom/galsazo/events/Event;)V", "")]
        public void DispatchEvent(Event e)
        {
        }

        [Register("openPopup", "(Landroid/app/Activity;Ljava/lang/String;)V", "")]
        public void OpenPopup(Activity activity, string parameters)
        {
            activity.StartActivity(new Intent().SetClassName(activity, PopupActivity));
        }
    }
}
