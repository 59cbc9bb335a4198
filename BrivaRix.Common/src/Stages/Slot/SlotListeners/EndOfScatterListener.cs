/*
 * Shows the end-of-scatter popup for an EndScatterGame message. If the modal answer is true, it
 * posts a scatter sharing message carrying the total win, the game id, the icon id and the slot
 * name. Popup removal and the awaiter release sit in a finally block, so they run even when no
 * slot is set and nothing was shown.
 */
using System;
using System.Threading;
using BrivaRix.Common.Managers.SocialSharing;
using BrivaRix.Common.Screens;
using BrivaRix.Common.Screens.Popups;
using Evtero;
using Plugin.Common.Slot;
using Plugin.Common.Slot.Events;
using ReelsEngine;
using ReelsEngine.BaseGame;
using Slots.Common;
using Slots.Common.Helpers;

namespace BrivaRix.Common.Stages.Slot.SlotListeners
{
    public class EndOfScatterListener : PopupSlotListener,
        IListener<SlotEvents.EndScatterGame>
    {
        private readonly Action OnShow;
        private readonly GraphicsSlotGame<BaseReelsGame> _currentSlot;
        /// <summary>
        /// Fixed at construction and used only to build the ScatterSharing payload, together with
        /// _slotName.
        /// </summary>
        private readonly int _gameId;
        private readonly string _slotName;

        public EndOfScatterListener(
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

        /// <summary>
        /// Declared async void, so completion is reported only through awaiter.Release and never by
        /// a returned task.
        /// </summary>
        public async void Handle(SlotEvents.EndScatterGame message)
        {
            var awaiter = message.Awaiter;
            try
            {
                if (_currentSlot != null)
                {
                    var popup = await _screenFactory.EndScatterPopup(_currentSlot.SlotContentManager)
                        .WithCancellation(_cancellationToken);
                    popup.Init(message.TotalWin);
                    popup.Show += OnShow;
                    // Uses a fixed 0.85 fade, and the popup is not repositioned before it is
                    // shown.
                    var result = await _screen.ShowModal(popup, _cancellationToken, 0.85f);
                    if (result)
                    {
                        _eventAggregator.SendMessageAsync(new SocialSharingMessage(new ScatterSharing(message.TotalWin, _gameId, message.IconId, _slotName)));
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
