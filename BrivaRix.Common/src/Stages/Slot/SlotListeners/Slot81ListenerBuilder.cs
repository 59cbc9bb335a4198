/*
 * Builds the listener set for slot 81 on the state-machine builder. The constructor gives the end
 * of free spin, start of free spin and paytable popups vertical centering and a 0.7 fade. Only the
 * start popup is also centered over the slot. The mega/big win step adds one custom extra win
 * listener with its own popup config.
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
    /// 81 slot listeners builder.
    /// </summary>
    internal class Slot81ListenerBuilder : GameStateMachineSlotListenersBuilder
    {
        #region Constructors

        public Slot81ListenerBuilder(ApplicationEventsAggregator applicationEventsAggregator,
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
            // Edited in place, so properties not set here keep the base constructor's values.
            EndOfFreeSpinConfig.NeedCenterOverSlot = false;
            EndOfFreeSpinConfig.NeedCenterVertical = true;
            EndOfFreeSpinConfig.Fade = 0.7f;

            // This is the only config here with NeedCenterOverSlot set to true.
            StartOfFreeSpinConfig.NeedCenterOverSlot = true;
            StartOfFreeSpinConfig.NeedCenterVertical = true;
            StartOfFreeSpinConfig.Fade = 0.7f;

            PaytableConfig.NeedCenterOverSlot = false;
            PaytableConfig.NeedCenterVertical = true;
            PaytableConfig.Fade = 0.7f;
        }

        #endregion

        #region Protected

        #region Overrides of SlotListenersBuilder

        /// <summary>
        /// The base version is not called. Unlike several sibling builders, this one leaves the
        /// listener's popup config untouched.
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
            _listeners.Add(customExtraWin);
        }

        #endregion

        #endregion
    }
}
