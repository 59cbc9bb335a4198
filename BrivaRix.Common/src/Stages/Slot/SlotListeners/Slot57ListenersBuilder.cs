/*
 * Builds the listener set for slot 57 on the state-machine builder. The constructor keeps the base
 * configs. Only the end of free spin step is replaced, with a plain end listener whose popup does
 * not send a close event.
 */
using System.Threading;
using System;
using BrivaRix.Common.Screens;
using BrivaRix.Common.Screens.Popups;
using BrivaRix.Common.Stages.Panels;
using Evtero;
using Plugin.Common.Slot;
using ReelsEngine.BaseGame;
using Slots.Common;

namespace BrivaRix.Common.Stages.Slot.SlotListeners
{
    /// <summary>
    /// Slot 57 listeners builder.
    /// </summary>
    internal class Slot57ListenersBuilder : GameStateMachineSlotListenersBuilder
    {
        #region Constructors

        public Slot57ListenersBuilder(ApplicationEventsAggregator applicationEventsAggregator,
            TopPanelControllerBase topPanelController,
            ScreenFactory screenFactory,
            CancellationToken cancellationToken,
            IViewContext screen,
            IComponentManager componentManager,
            GraphicsSlotGame<BaseReelsGame> currentSlot,
            int gameSubTypeId,
            string name,
            Action raiseToTop,
            IEventAggregator eventAggregator)
            : base(applicationEventsAggregator, topPanelController, screenFactory, cancellationToken, screen, componentManager, currentSlot, gameSubTypeId, name, raiseToTop, eventAggregator)
        {
        }

        #endregion

        #region Overrides of SlotListenersBuilder

        public override void EndOfFreeSpinListerner()
        {
            // Sets NeedSendCloseEvent on the listener's existing config through a nested
            // initializer, leaving its other popup settings unchanged. The builder's
            // EndOfFreeSpinConfig is not passed to this listener.
            var listener = new EndOfFreeSpinListener(_screenFactory, _cancellationToken, _screen, RaiseToTop, _currentSlot, _componentManager, _eventAggregator)
                {
                    PopupConfig = {NeedSendCloseEvent = false}
                };

            _listeners.Add(listener);
        }

        #endregion
    }
}
