/*
 * Passes each pending link from the shared deeplinking service to ProcessLinkAsync. That method
 * first checks that the current stage is past the null and pre-lobby stages and has a screen, then
 * acts on the link's kind. A GclidDeeplinkItem posts a GclidEvent to the event stream. A
 * GiftDeeplinkItem collects its coupon through the gift manager and shows a success or error popup
 * modally on the stage's screen.
 */
using System.Threading.Tasks;
using BrivaRix.Common.Managers.Gifts;
using BrivaRix.Common.Stages;
using BrivaRix.Common.Stages.PreLobby;
using Core;
using Slots.Common.Analytics.EventStreaming;
using Slots.Common.Lobby.Model.Gifts;
using XLog;

namespace BrivaRix.Common
{
    /// <summary>
    /// Handles the links the app was opened with once a stage past the loading screen runs: a
    /// coupon link collects the gift and tells the player, a referrer link is reported. Links that
    /// arrive earlier stay queued in DeeplinkingService.
    /// </summary>
    public class DeeplinkController
    {
        private static readonly Logger Log = LogManager.Default.GetLogger(typeof(DeeplinkController).Name);

        private readonly IStageManager _stageManager;
        private readonly IGiftManager _giftManager;
        private readonly IScreenFactory _screenFactory;

        public DeeplinkController(IStageManager stageManager, IGiftManager giftManager, IScreenFactory screenFactory)
        {
            _stageManager = stageManager;
            _giftManager = giftManager;
            _screenFactory = screenFactory;
        }

        public void ProcessDeeplinks()
        {
            Static.DeeplinkingService.ProcessLinks(ProcessLinkAsync);
        }

        private async Task<bool> ProcessLinkAsync(DeepLinkItem item)
        {
            var stage = _stageManager.CurrentStage;
            // Returning false means the link was not handled yet; every path past this check
            // returns true.
            if (stage is NullStage || stage is PreLobbyStage || stage.Screen == null)
            {
                return false;
            }

            var gclid = item as GclidDeeplinkItem;
            if (gclid != null)
            {
                EventStream.PostEvent(new GclidEvent(gclid.Referrer, gclid.Product, true));
                return true;
            }

            var gift = item as GiftDeeplinkItem;
            if (gift != null)
            {
                // The coupon carries only the link's token.
                var result = await _giftManager.CollectGiftAsync(new Coupon { couponToken = gift.Token });
                Log.Info(string.Format("Deep link coupon collected: {0}", result.ResultType));
                if (result.ResultType == GiftCollectionResultType.Success)
                {
                    var popup = await _screenFactory.DeeplinkBonusPopup((long)result.Amount, result.CouponType);
                    await stage.Screen.ShowModal(popup);
                }
                else
                {
                    // Any result other than Success ends here, with one fixed message.
                    await stage.Screen.ShowModal(await _screenFactory.DeeplinkBonusErrorPopup("The gift could not be collected."));
                }
                return true;
            }

            // A link of any other kind counts as handled without anything being done.
            return true;
        }
    }
}
