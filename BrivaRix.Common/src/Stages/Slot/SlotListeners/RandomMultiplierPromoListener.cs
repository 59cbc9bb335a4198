/*
 * Shows a multiplier promotion popup for each PromotionWin message, but only once an
 * EnablePromotion message has switched the feature on. The popup is built from the current slot's
 * content manager and the message's scene path. It shows the win amount and multiplier modally,
 * and a true result posts a social sharing message. Opened and closed popup events bracket the
 * work, and the message's awaiter is released at the end.
 */
using System;
using System.Threading;
using BrivaRix.Common.Screens;
using BrivaRix.Common.Screens.Popups;
using Evtero;
using Plugin.Common.Slot;
using static Plugin.Common.Slot.Events.ExtraWinEvents;
using static Plugin.Common.Slot.Events.SlotEvents;
using ReelsEngine.BaseGame;
using Slots.Common;
using BrivaRix.Common.Managers.SocialSharing;
using Slots.Common.Helpers;

namespace BrivaRix.Common.Stages.Slot.SlotListeners
{
    public class RandomMultiplierPromoListener : PopupSlotListener, IListener<PromotionWin>, IListener<EnablePromotion>
    {
        #region Private fields

        private const string TITLE = "Wild Monkeys Are going bananas with higher multiplier!";
        private const string DESCRIPTION = "{0} Just won a massive Monkey Multiplier! Come and play";
        private readonly GraphicsSlotGame<BaseReelsGame> _currentSlot;
        /// <summary>
        /// False until the first EnablePromotion arrives, and nothing in this class clears it.
        /// PromotionWin messages that come earlier are ignored.
        /// </summary>
        private bool _promotionEnabled;
        private readonly int _gameId;
        private readonly string _slotName;

        #endregion

        #region Constructors

        public RandomMultiplierPromoListener(IComponentManager componentManager,
            ScreenFactory screenFactory,
            IViewContext screen,
            CancellationToken cancellationToken,
            GraphicsSlotGame<BaseReelsGame> currentSlot,
            int gameId,
            string slotName,
            IEventAggregator eventAggregator)
            : base(componentManager, screenFactory, screen, cancellationToken, eventAggregator)
        {
            _currentSlot = currentSlot;
            _gameId = gameId;
            _slotName = slotName;
        }

        #endregion

        #region IListener<PromotionWin> Members

        public async void Handle(PromotionWin message)
        {
            // A message with no awaiter gets a throwaway one, so the finally block can release it
            // without a null check.
            var awaiter = message.Awaiter ?? new ReelsEngine.Awaiter();
            if (_promotionEnabled && _currentSlot != null && _currentSlot.SlotContentManager != null)
            {
                // Sent before the try, so the PopupIsClosed in finally always pairs with it, even
                // if creating the popup throws.
                _eventAggregator.SendMessage(new PopupIsOpened());
                try
                {
                    var popup = await _screenFactory.RandomMultiplierPromoWinPopup(_currentSlot.SlotContentManager, message.ScenePath).WithCancellation(_cancellationToken);
                    popup.ConfigurePopup(message.WinAmount, message.Multiplier);
                    var result = await _screen.ShowModal(popup, _cancellationToken, 0.85f);
                    // Only a true modal result leads to sharing; a false result or a cancellation
                    // posts nothing.
                    if (result)
                    {
                        _eventAggregator.SendMessageAsync(new SocialSharingMessage(new PromoSharing(_gameId, _slotName, TITLE, DESCRIPTION)));
                    }
                }
                catch (OperationCanceledException)
                {
                    //Skip
                }
                finally
                {
                    // Runs on success, on cancellation and on any other exception. Waiters on the
                    // awaiter are therefore released and the popup removed on every path through
                    // this branch.
                    _eventAggregator.SendMessage(new PopupIsClosed());
                    awaiter.Release();
                    RemovePopup(true);
                }
            }
        }         

        #endregion

        #region IListener<EnablePromotion> Members

        public void Handle(EnablePromotion message)
        {
            _promotionEnabled = true;
        }

        #endregion
    }
}
