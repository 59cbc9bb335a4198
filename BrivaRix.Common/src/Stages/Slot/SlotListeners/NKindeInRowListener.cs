/*
 * Shows the N-in-a-row popup for an NKindeInRow event. It sends PopupIsOpened, loads the popup
 * from the slot's content manager and the scene path in the message, shifts it sideways, runs it
 * with the message count and shows it modally. In every outcome the finally block removes popup
 * resources, sends PopupIsClosed and releases the message's awaiter. With no current slot, only
 * these opening and closing steps happen.
 */
using Evtero;
using Plugin.Common.Slot;
using static Plugin.Common.Slot.Events.ExtraWinEvents;
using static Plugin.Common.Slot.Events.SlotEvents;
using ReelsEngine;
using ReelsEngine.BaseGame;
using Slots.Common;
using Slots.Common.Helpers;
using System;
using System.Threading;
using BrivaRix.Common.Screens;
using Result = Evtero.Unit;

namespace BrivaRix.Common.Stages.Slot.SlotListeners
{
    internal class NKindeInRowListener : PopupSlotListener, IListener<NKindeInRow>
    {
        private readonly GraphicsSlotGame<BaseReelsGame> _currentSlot;
        private readonly Action OnShow;

        public NKindeInRowListener(IComponentManager componentManager, ScreenFactory screenFactory, IViewContext screen, Action onShow, GraphicsSlotGame<BaseReelsGame> currentSlot, CancellationToken cancellationToken, IEventAggregator eventAggregator)
            : base(componentManager, screenFactory, screen, cancellationToken, eventAggregator)
        {
            OnShow = onShow;
            _currentSlot = currentSlot;
        }


        public async void Handle(NKindeInRow message)
        {
            _eventAggregator.SendMessage<PopupIsOpened>();
            // The awaiter is taken before the try, so the finally block and the closing await both
            // use the same instance.
            var awaiter = message.Awaiter;
            try
            {
                if (_currentSlot != null)
                {
                    var popup = await _screenFactory.NKindeInRowPopup(_currentSlot.SlotContentManager, message.ScenePath).WithCancellation(_cancellationToken);
                    // Shifts right by half the contest panel width; with a width of 200 the popup
                    // moves 100 units.
                    popup.SceneObject.Model.Position += new Vector2D(_currentSlot.ContestPanelWidth * 0.5f, 0);
                    popup.Show += OnShow;
                    popup.Run(message.Count);
                    await _screen.ShowModal(popup, _cancellationToken);
                    popup.Show -= OnShow;
                }
            }
            catch (OperationCanceledException)
            {
            }
            finally
            {
                RemovePopup();
                _eventAggregator.SendMessage<PopupIsClosed>();
                awaiter.Release();
            }
            // Awaits the awaiter released just above, after cleanup and the closed message have
            // already run.
            await awaiter;
        }        
    }
}
