/*
 * Builds the listener set for slot 79 on the state-machine builder. The constructor swaps in new
 * configs that skip centering over the slot and center vertically. They fade at 0.7 for the free
 * spin popups and at 0.8 for the paytable. The start of free spin step uses
 * Slot86StartOfFreeSpinListener, and the end step uses a win/lose listener, each given the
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
using System;

namespace BrivaRix.Common.Stages.Slot.SlotListeners
{
    /// <summary>
    /// 79 slot listeners builder.
    /// </summary>
    internal class Slot79ListenerBuilder : GameStateMachineSlotListenersBuilder
    {
        #region Constructors

        public Slot79ListenerBuilder(ApplicationEventsAggregator applicationEventsAggregator,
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
            // Replacing the configs rather than editing them means any property not listed takes
            // the PopupSlotConfig default, not a value the base constructor set.
            StartOfFreeSpinConfig = new PopupSlotConfig()
            {
                NeedCenterOverSlot = false,
                NeedCenterVertical = true,
                Fade = 0.7f
            };
            EndOfFreeSpinConfig = new PopupSlotConfig()
            {
                NeedCenterOverSlot = false,
                NeedCenterVertical = true,
                Fade = 0.7f
            };
            PaytableConfig = new PopupSlotConfig()
            {
                NeedCenterOverSlot = false,
                NeedCenterVertical = true,
                Fade = 0.8f
            };
        }

        #endregion

        #region Overrides of SlotListenersBuilder

        public override void BuildStartFreeSpinListerner()
        {
            // Uses Slot86StartOfFreeSpinListener with the replaced StartOfFreeSpinConfig, so its
            // popup fades at 0.7.
            _listeners.Add(new Slot86StartOfFreeSpinListener(_screenFactory, _cancellationToken, _screen, RaiseToTop, _currentSlot, _componentManager, _eventAggregator) { PopupConfig = StartOfFreeSpinConfig });
        }

        public override void EndOfFreeSpinListerner()
        {
            // The end popup uses EndOfFreeSpinConfig, also at a 0.7 fade.
            _listeners.Add(new EndOfFreeSpinLoseWinListener(_screenFactory, _cancellationToken, _screen, RaiseToTop, _currentSlot, _componentManager, _eventAggregator) { PopupConfig = EndOfFreeSpinConfig });
        }
        #endregion
    }
}
