/*
 * Builds the listener set for slot 101 on the state-machine builder. The constructor gives the
 * start and end of free spin popups and the paytable vertical centering with a 0.75 fade. It also
 * turns off centering over the slot for the start-slot popup, with the same fade. The mega/big win
 * step adds one custom extra win listener, centered vertically.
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
    /// 101 slot listeners builder.
    /// </summary>
    internal class Slot101ListenersBuilder : GameStateMachineSlotListenersBuilder
    {
        #region Constructors

        public Slot101ListenersBuilder(ApplicationEventsAggregator applicationEventsAggregator,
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
            // Configs are edited in place rather than replaced, so settings not named here keep
            // the base constructor's values.
            EndOfFreeSpinConfig.NeedCenterVertical = true;
            EndOfFreeSpinConfig.Fade = 0.75f;

            StartOfFreeSpinConfig.NeedCenterVertical = true;
            StartOfFreeSpinConfig.Fade = 0.75f;
            
            PaytableConfig.NeedCenterVertical = true;
            PaytableConfig.Fade = 0.75f;

            // Only the start-slot config is told not to center over the slot; the other three keep
            // whatever value that flag already holds.
            StartSlotConfig.NeedCenterOverSlot = false;
            StartSlotConfig.Fade = 0.75f;
        }        

        #endregion

        #region Protected

        #region Overrides of SlotListenersBuilder

        /// <summary>
        /// Does not call the base version, so this one listener is all this step adds.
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

        #endregion
    }
}
