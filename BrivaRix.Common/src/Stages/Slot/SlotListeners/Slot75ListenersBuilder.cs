/*
 * Builds the listener set for slot 75 on the common builder. Only the gift spin step changes, so
 * that its listener's popup is not centered over the slot.
 */
using System.Threading;
using BrivaRix.Common.Screens;
using BrivaRix.Common.Screens.Popups;
using BrivaRix.Common.Stages.Panels;
using Evtero;
using Plugin.Common.Slot;
using ReelsEngine.BaseGame;
using Slots.Common;
using System;

namespace BrivaRix.Common.Stages.Slot.SlotListeners
{
    /// <summary>
    /// 75 slot listeners builder.
    /// </summary>
    internal class Slot75ListenersBuilder : CommonSlotListenersBuilder
    {
        #region Constructors

        public Slot75ListenersBuilder(ApplicationEventsAggregator applicationEventsAggregator,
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

        protected override void BuildGiftSpinListener()
        {
            // The base version is not called; this single listener, with its own config edited in
            // place, is what the step adds. Every other step and every popup config comes from the
            // base builder unchanged.
            var listener = new GiftSpinListener(_screenFactory, _screen, _currentSlot, _componentManager, _cancellationToken, _eventAggregator);
            listener.PopupConfig.NeedCenterOverSlot = false;
            _listeners.Add(listener);
        }

        #endregion
    }
}
