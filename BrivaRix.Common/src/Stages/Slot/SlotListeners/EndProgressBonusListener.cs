/*
 * Shows the progressive-bonus result popup for an EndProgreesBonus message, centred vertically
 * over the slot and filled with the multiplier, the progressive prize and the total win. A true
 * modal answer posts a progress-bonus sharing message with the game id, the total win and the slot
 * name. The finally block removes the popup and releases the awaiter whether the flow finishes, is
 * cancelled or throws.
 */
using System;
using System.Threading;
using BrivaRix.Common.Managers.SocialSharing;
using BrivaRix.Common.Screens;
using BrivaRix.Common.Screens.Popups;
using Evtero;
using Evtero.Scene;
using Plugin.Common.Slot;
using Plugin.Common.Slot.Events;
using ReelsEngine;
using ReelsEngine.BaseGame;
using Slots.Common;
using Slots.Common.Helpers;

namespace BrivaRix.Common.Stages.Slot.SlotListeners
{
    public class EndProgressBonusListener : PopupSlotListener,
        IListener<SlotEvents.EndProgreesBonus>
    {
        private readonly Action OnShow;
        private readonly GraphicsSlotGame<BaseReelsGame> _currentSlot;
        private readonly int _gameId;
        private readonly string _slotName;

        public EndProgressBonusListener(
            ScreenFactory screenFactory,
            CancellationToken cancellationToken,
            IViewContext screen,
            Action onShow,
            GraphicsSlotGame<BaseReelsGame> currentSlot,
            IComponentManager componentManager, int gameId, string slotName, IEventAggregator eventAggregator)
            : base(componentManager, screenFactory, screen, cancellationToken, eventAggregator)
        {
            OnShow = onShow;
            _currentSlot = currentSlot;
            _gameId = gameId;
            _slotName = slotName;
        }

        public async void Handle(SlotEvents.EndProgreesBonus message)
        {
            var awaiter = message.Awaiter;
            try
            {
                if (_currentSlot != null)
                {
                    // Takes an extra reference on the message's awaiter before the first await,
                    // and only when a slot is set. The finally block releases once on every path.
                    awaiter.AddRef();
                    var popup = await _screenFactory.EndProgressBonusPopup(_currentSlot.SlotContentManager)
                           .WithCancellation(_cancellationToken);

                    // Requires _currentSlot.Game to be a SlotsGame: the as cast gives null for any
                    // other type, and the member access then throws an exception that the catch
                    // does not handle. Example: a coordinate height of 1080 and a slot height of
                    // 900 shift the popup 90 units.
                    popup.SceneObject.Model.Position += new Vector2D(0, ((_currentSlot.Game as SlotsGame).DeviceScreen.SlotCoordinateSystem.Height - _currentSlot.Model.Size.Height)*0.5f);

                    popup.Init(message.Multiplier, message.ProgressivePrize, message.TotalWin);
                    popup.Show += OnShow;
                    var result = await _screen.ShowModal(popup, _cancellationToken, 0.85f);
                    if (result)
                    {
                        _eventAggregator.SendMessageAsync(new SocialSharingMessage(new ProgressBonusSharing(_gameId, message.TotalWin, _slotName)));    
                    }
                }
            }
            catch (OperationCanceledException)
            {
                // ignored
            }
            finally
            {
                RemovePopup(true);
                awaiter.Release();
            }
        }
    }
}
