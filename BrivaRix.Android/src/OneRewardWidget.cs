/*
 * Connects a Java reward SDK to IOneRewardWidget. InitializeAsync creates the SDK wrapper once,
 * starts it and returns a task. Pass completes that task with a status on a received event, or
 * with null on an error event. Pass also raises DataUpdated and StatusChanged for the matching SDK
 * events. OpenPopup, GetStatusPointsForAmount and RefreshData use _oneReward without a null check,
 * so InitializeAsync must run before them.
 */
using Java.Lang;
using System;
using System.Threading.Tasks;

using Android.Content;
using Com.Galsazo.Events;
using Com.Galsazo.One.Reward;
using Org.Json;
using BrivaRix.Common.Managers.TotalRewardSocial;
using Slots.Common.Helpers;
using XLog;
namespace BrivaRix.Android
{
    public class OneRewardWidget : Java.Lang.Object, IEventCallback, IOneRewardWidget
    {     
        private AndroidOneRewardWidget _oneReward = null;
        /// <summary>
        /// Both events start with an empty handler, so Pass can raise them without a null check.
        /// </summary>
        public event Action StatusChanged = () => { };
        public event Action DataUpdated = () => { };
        private TaskCompletionSource<TrsStatus> _iniTaskCompletionSource = new TaskCompletionSource<TrsStatus>();
        private static Logger Logger = LogManager.Default.GetLogger(typeof(OneRewardWidget).Name);
        public void Pass(Event e)
        {
            Logger.Debug($"Pass event {e.Type}");
            switch (e.Type)
            {
                case "OneRewardEvent.received":
                    // TrySetResult takes effect only the first time; later received events, such
                    // as those after RefreshData, only raise DataUpdated.
                    _iniTaskCompletionSource.TrySetResult(new TrsStatus() { AccountId = _oneReward.OneRewardResponseData.Status.TrAccountId, Enabled = true, Status = (TrsStatusType)_oneReward.OneRewardResponseData.Status.StatusId, LevelUpStatusPoints = TryGetLevelUpStatusPoints() });
                    DataUpdated();
                    break;
                case "OneRewardEvent.statusChange":
                    StatusChanged();
                    break;
                case "OneRewardEvent.error":
                    _iniTaskCompletionSource.TrySetResult(null);
                    break;
            }
        }

        private int TryGetLevelUpStatusPoints()
        {
            try
            {
                // A missing key anywhere along appRewards.levelUp.statusPoints makes the JSON
                // calls throw, and that is reported as 0 points.
                return _oneReward.OneRewardResponseData.Obj.GetJSONObject("appRewards").GetJSONObject("levelUp").GetInt("statusPoints");
            }
            catch
            {
                return 0;
            }
        }
        public void OpenPopup()
        {
            Logger.Debug("OpenPopup");
            var app = global::Android.App.Application.Context as MainApplication;
            // Nothing opens when the application object is not a MainApplication or no
            // MainActivity has been set.
            if (app != null && app.MainActivity != null)
            {
                Logger.Debug("OpenPopup opening...");
                _oneReward.OpenPopup(app.MainActivity, "");
            }
        }

        public Task<TrsStatus> InitializeAsync(string trUrl, string appKey, string userId, string sessionId, string currency)
        {
            // Each call gets a fresh source, so Pass no longer completes a task returned by an
            // earlier call.
            _iniTaskCompletionSource = new TaskCompletionSource<TrsStatus>();
            if (_oneReward == null)
            {
                _oneReward = new AndroidOneRewardWidget();
                // Pass is subscribed only when the wrapper is created, so repeated calls do not
                // add duplicate handlers.
                _oneReward.OnEvent += Pass;
            }
            _oneReward.Init(trUrl, appKey, userId, sessionId, currency, "Google");
            Logger.Debug($"InitWithUrl {trUrl}, {appKey}, {userId}, {sessionId}");

            return _iniTaskCompletionSource.Task;
        }

        /// <summary>
        /// Built anew on each read. It is null until the SDK has response data with a status, and
        /// null after any exception.
        /// </summary>
        public TrsStatus CurrentStatus => ToTotalRewardStatus();

        private TrsStatus ToTotalRewardStatus()
        {
            try
            {
                if (_oneReward == null || _oneReward.OneRewardResponseData == null || _oneReward.OneRewardResponseData.Status == null)
                {
                    return null;
                }

                return new TrsStatus()
                {
                    Enabled = true,
                    Status = (TrsStatusType)_oneReward.OneRewardResponseData.Status.StatusId,
                    AccountId = _oneReward.OneRewardResponseData.Status.TrAccountId,
                    LevelUpStatusPoints = TryGetLevelUpStatusPoints()
                };
            }
            catch (System.Exception e)
            {
                Logger.Warn("ToTotalRewardStatus", e);
            }

            return null;
        }

        public int GetStatusPointsForAmount(double amount)
        {
            // The amount is narrowed from double to float before the SDK converts it.
            var spAmount = _oneReward.ExchangeRate.GetStatusPointsForAmount((float)amount);
            Logger.Debug($"GetStatusPointsForAmount({amount})={spAmount}");
            return spAmount;
        }

        public void RefreshData()
        {
            Logger.Debug("RefreshData");
            // The fresh data arrives later through Pass as a received event, which raises
            // DataUpdated.
            _oneReward.RetrieveOneRewardData();
        }
    }

#region extension classes

    public class AndroidOneRewardWidget : OneReward
    {
        public event Action<Event> OnEvent = e => { };
        public override void DispatchEvent(Event p0)
        {
            // Every dispatched event reaches OnEvent first and only then the base implementation.
            OnEvent(p0);
            base.DispatchEvent(p0);            
        }
    }
#endregion
}
