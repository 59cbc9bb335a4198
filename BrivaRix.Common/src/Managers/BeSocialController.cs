/*
 * Shows the prompt that asks the player to link a social account, and reports whether the player
 * chose to connect. ShowBeSocialPopup builds the popup through ScreenFactory, gives it the bonus
 * from GameSession.FacebookRewardCoins and shows it as a modal on the given view context. Choosing
 * Why opens a second popup with the same bonus, and only its ConnectToSocial result counts as
 * connecting. ShowGiftBeSocialPopup does the same with the gift variant and has no second step. A
 * cancelled popup is swallowed, and both methods then return false, as they do for any non-connect
 * choice.
 */
using System;
using System.Threading.Tasks;
using BrivaRix.Common.Screens;
using BrivaRix.Common.Screens.Popups;
using Slots.Common;
using Slots.Common.Lobby.Model;

namespace BrivaRix.Common.Managers
{
    public class BeSocialController
    {
        private readonly GameSession _gameSession;
        private readonly ScreenFactory _screenFactory;

        public BeSocialController(GameSession gameSession, ScreenFactory screenFactory)
        {
            _gameSession = gameSession;
            _screenFactory = screenFactory;
        }

        public async Task<bool> ShowBeSocialPopup(IViewContext viewContext)
        {
            try
            {
                BeSocialPopup beSocialPopup = await _screenFactory.BeSocialPopup();
                
                beSocialPopup.SetBonus(_gameSession.FacebookRewardCoins);

                BeSocialPopupResult beSocialPopupResult = await viewContext.ShowModal(beSocialPopup);

                switch (beSocialPopupResult)
                {
                    case BeSocialPopupResult.ConnectToFacebook:
                        return true;
                    // Why leads to a second modal; any result there other than ConnectToSocial
                    // reaches the break, and the method returns false.
                    case BeSocialPopupResult.Why:
                        WhyPopup whyPopup = await _screenFactory.WhyPopup();

                        whyPopup.SetBonus(_gameSession.FacebookRewardCoins);

                        WhyPopupResult whyPopupResult = await viewContext.ShowModal(whyPopup);
                          
                        if (whyPopupResult == WhyPopupResult.ConnectToSocial)
                        {
                            return true;
                        }
                        break;
                }
            }
            catch (OperationCanceledException)
            {
                
            }

            // Reached after a cancellation and for every choice that is not a connect, so callers
            // can read false as not connecting.
            return false;
        }

        public async Task<bool> ShowGiftBeSocialPopup(IViewContext viewContext)
        {
            try
            {
                GiftSocialPopup giftSocialPopup = await _screenFactory.GiftBeSocialPopup();

                giftSocialPopup.SetBonus(_gameSession.FacebookRewardCoins);

                BeSocialPopupResult beSocialPopupResult = await viewContext.ShowModal(giftSocialPopup);

                if (beSocialPopupResult == BeSocialPopupResult.ConnectToFacebook)
                {
                    return true;
                }
            }
            catch (OperationCanceledException)
            {

            }
            return false;
        }
    }
}
