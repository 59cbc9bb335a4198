/*
 * Builds the listener set for slot 4 on the state-machine builder. The constructor replaces the
 * start and end of free spin and paytable configs with fresh ones that skip centering over the
 * slot, center vertically and fade at 0.85. The start of free spin step adds an empty start
 * listener, and the paytable step adds a slot-specific paytable listener. Both receive the
 * matching config.
 */
using System.Threading;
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
    /// Slot 4 listeners builder.
    /// </summary>
    internal class Slot4ListenerBuilder : GameStateMachineSlotListenersBuilder
    {
        #region Constructors

        public Slot4ListenerBuilder(ApplicationEventsAggregator applicationEventsAggregator,
            TopPanelControllerBase topPanelController,
            ScreenFactory screenFactory,
            CancellationToken cancellationToken,
            IViewContext screen,
            IComponentManager componentManager,
            GraphicsSlotGame<BaseReelsGame> currentSlot,
            int gameSubTypeId,
            string name,
            System.Action raiseToTop,
            IEventAggregator eventAggregator)
            : base(applicationEventsAggregator, topPanelController, screenFactory, cancellationToken, screen, componentManager, currentSlot, gameSubTypeId, name, raiseToTop, eventAggregator)
        {
            // New objects replace the base configs. Any property not set in these initializers
            // takes the PopupSlotConfig default instead of a value the base constructor may have
            // set.
            StartOfFreeSpinConfig = new PopupSlotConfig()
                {
                    NeedCenterOverSlot = false,
                    NeedCenterVertical = true,
                    Fade = 0.85f
                };
            EndOfFreeSpinConfig = new PopupSlotConfig()
                {
                    NeedCenterOverSlot = false,
                    NeedCenterVertical = true,
                    Fade = 0.85f
                };
            PaytableConfig = new PopupSlotConfig()
                {
                    NeedCenterOverSlot = false,
                    NeedCenterVertical = true,
                    Fade = 0.85f
                };
        }

        #endregion

        #region Public

        #region Overrides of SlotListenersBuilder

        /// <summary>
        /// The base version is not called, so the empty start listener is the only one this step
        /// adds.
        /// </summary>
        public override void BuildStartFreeSpinListerner()
        {
            _listeners.Add(new EmptyStartOfFreeSpinsListener(_screenFactory, _cancellationToken, _screen, RaiseToTop, _currentSlot, _componentManager, _eventAggregator) { PopupConfig = StartOfFreeSpinConfig });
        }

        /// <summary>
        /// Replaces the base paytable listener with Slot4PaytableListener, which builds its
        /// paytable through a different factory method.
        /// </summary>
        public override void PaytableListerner()
        {
            _listeners.Add(new Slot4PaytableListener(_screenFactory, _cancellationToken, _screen, RaiseToTop, _currentSlot, _componentManager, _eventAggregator) { PopupConfig = PaytableConfig });
        }

        #endregion

        #endregion
    }
}
