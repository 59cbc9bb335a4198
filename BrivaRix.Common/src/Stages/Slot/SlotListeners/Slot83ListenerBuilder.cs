/*
 * Builds the listener set for slot 83 on the state-machine builder. The constructor sets a 0.7
 * fade and turns off centering over the slot for the end and start of free spin popups and the
 * paytable. All of them except the start popup are centered vertically. The mega/big win step adds
 * a custom extra win listener, centered vertically.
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
    /// Slot 83 listeners builder.
    /// </summary>
    internal class Slot83ListenerBuilder : GameStateMachineSlotListenersBuilder
    {
        #region Constructors

        public Slot83ListenerBuilder(ApplicationEventsAggregator applicationEventsAggregator,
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
            EndOfFreeSpinConfig.NeedCenterOverSlot = false;
            EndOfFreeSpinConfig.NeedCenterVertical = true;
            EndOfFreeSpinConfig.Fade = 0.7f;

            StartOfFreeSpinConfig.NeedCenterOverSlot = false;
            // Only the start popup is left uncentered vertically; the end and paytable popups are
            // centered.
            StartOfFreeSpinConfig.NeedCenterVertical = false;
            StartOfFreeSpinConfig.Fade = 0.7f;

            PaytableConfig.NeedCenterOverSlot = false;
            PaytableConfig.NeedCenterVertical = true;
            PaytableConfig.Fade = 0.7f;
        }

        #endregion

        #region Overrides of SlotListenersBuilder

        /// <summary>
        /// Replaces the base version. Vertical centering is set on the listener's own config after
        /// construction, and its other settings stay as created.
        /// </summary>
        protected override void BuildMegaBigWinPopupListeners()
        {
            var customExtraWin = new CustomExtraWinListener(_componentManager,
            _screenFactory,
            _screen,
            _cancellationToken,
            _currentSlot,
            _gameSubTypeId,
            _eventAggregator);
            customExtraWin.PopupConfig.NeedCenterVertical = true;

            _listeners.Add(customExtraWin);
        }

        #endregion
    }
}
