/*
 * Opens the slot's paytable as a modal popup when the paytable is pressed. The popup is bracketed
 * by opened and closed events, both for popups in general and for the paytable itself. Position
 * offsets and fade come from PopupConfig. Subclasses can change how the paytable is built by
 * overriding CreatePaytable.
 */
using Evtero;
using Plugin.Common.Slot;
using static Plugin.Common.Slot.Events.FooterEvents;
using static Plugin.Common.Slot.Events.PaytableEvents;
using static Plugin.Common.Slot.Events.SlotEvents;
using ReelsEngine;
using ReelsEngine.BaseGame;
using Slots.Common;
using Slots.Common.Helpers;
using BrivaRix.Common.Screens;
using System;
using System.Threading;
using Evtero.Scene;
using BrivaRix.Common.Screens.Popups;
using System.Threading.Tasks;

namespace BrivaRix.Common.Stages.Slot.SlotListeners
{
    public class PaytableListener : PopupSlotListener, IListener<PaytablePressed>
    {
        protected readonly GraphicsSlotGame<BaseReelsGame> _currentSlot;
        private readonly Action OnShow;

        public PaytableListener(ScreenFactory screenFactory, CancellationToken cancellationToken, IViewContext screen, Action onShow, GraphicsSlotGame<BaseReelsGame> currentSlot, IComponentManager componentManager, IEventAggregator eventAggregator)
            : base(componentManager, screenFactory, screen, cancellationToken, eventAggregator)
        {
            OnShow = onShow;
            _currentSlot = currentSlot;
        }

        public async void Handle(PaytablePressed message)
        {
            _eventAggregator.SendMessage<PopupIsOpened>();
            _eventAggregator.SendMessage<PaytableIsOpened>();
            
            // Created locally and given one reference, which the finally block releases before the
            // closing await.
            var awaiter = new Awaiter();
            try
            {
                awaiter.AddRef();
                if (_currentSlot != null)
                {
                    var popup = await CreatePaytable().WithCancellation(_cancellationToken);
                    // Shifts right by half the contest panel width; a width of 200 moves the popup
                    // 100 units.
                    if (PopupConfig.NeedCenterOverSlot)
                        popup.SceneObject.Model.Position += new Vector2D(_currentSlot.ContestPanelWidth * 0.5f, 0);

                    // Offsets by half the gap between screen and slot heights; a screen of 1000
                    // and a slot of 800 move the popup 100 units vertically.
                    if (PopupConfig.NeedCenterVertical)
                        popup.SceneObject.Model.Position += new Vector2D(0, (Static.Game.DeviceScreen.SlotCoordinateSystem.Height - _currentSlot.Model.Size.Height) * 0.5f);                    

                    popup.Show += OnShow;
                    await _screen.ShowModal(popup, _cancellationToken, PopupConfig.Fade);
                }
            }
            catch (OperationCanceledException)
            {
            }
            finally
            {
                RemovePopup();
                _eventAggregator.SendMessage<PopupIsClosed>();
                _eventAggregator.SendMessage<PaytableIsClosed>();
                awaiter.Release();
            }
            await awaiter;
        }

        /// <summary>
        /// The default builds the paytable from the slot's content manager; Handle calls it only
        /// when a current slot exists.
        /// </summary>
        protected virtual Task<Paytable> CreatePaytable()
        {
            return  _screenFactory.Paytable(_currentSlot.SlotContentManager);
        }
    }
}
