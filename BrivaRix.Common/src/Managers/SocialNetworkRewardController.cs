/*
 * Collects a pending social network bonus and shows a popup with the coins gained. The collect
 * request is retried through the request facade until it succeeds or the token cancels. The popup
 * appears only for a positive amount and is disposed after the modal closes.
 */
namespace BrivaRix.Common.Managers
{
    using System;
    using System.Threading;
    using System.Threading.Tasks;

    using BrivaRix.Common.Screens;
    using BrivaRix.Common.Screens.Popups.FacebookReward;

    using Slots.Common;
    using Slots.Common.Lobby;
    using Slots.Common.Lobby.Model;
    using Slots.Common.Lobby.Model.Bonus;

    public class SocialNetworkRewardController : ISocialNetworkRewardController
    {
        private readonly GameSession _gameSession;
        private readonly BonusServiceFacade _bonusServiceFacade;
        private readonly RequestFacade _requestFacade;
        private readonly ScreenFactory _screenFactory;

        public SocialNetworkRewardController(GameSession gameSession, BonusServiceFacade bonusServiceFacade, RequestFacade requestFacade, ScreenFactory screenFactory)
        {
            _gameSession = gameSession;
            _bonusServiceFacade = bonusServiceFacade;
            _requestFacade = requestFacade;
            _screenFactory = screenFactory;
        }

        /// <summary>
        /// A null response means nothing to collect and returns at once. Cancellation during the
        /// request or the popup is swallowed, so callers never see OperationCanceledException from
        /// here.
        /// </summary>
        public async Task CollectRewardsWithPopup(UserBonusesResponse facebookReward, IViewContext viewContext, CancellationToken cancellationToken)
        {
            if (facebookReward == null)
            {
                return;
            }

            try
            {
                var coinsCollected = await _requestFacade.CallAndRepeatWhileFails(() => _bonusServiceFacade.CollectBonusesAsync(facebookReward), viewContext, cancellationToken);
                // A zero or negative amount skips the popup, leaving the call with no visible
                // effect.
                if (coinsCollected > 0)
                {
                    // The using block disposes the popup only after ShowModal completes, so it
                    // stays alive while on screen.
                    using (var popup = await _screenFactory.FacebookRewardPopup())
                    {
                        popup.SetBonus(coinsCollected);
                        await viewContext.ShowModal(popup);
                    }
                }
            }
            catch (OperationCanceledException)
            {
            }
        }
    }
}
