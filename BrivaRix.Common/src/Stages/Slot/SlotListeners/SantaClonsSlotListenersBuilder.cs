/*
 * Builds the Santa Claus slot's listener set on top of the state-machine builder. The constructor
 * centers the start-of-free-spin, end-of-free-spin and paytable popups vertically with a 0.75
 * fade. The mega/big win step is replaced by one custom extra win listener that carries its own
 * sharing title.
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
    /// Santa Claus slot listeners builder.
    /// </summary>
    internal class SantaClonsSlotListenersBuilder : GameStateMachineSlotListenersBuilder
    {
        #region Constructors

        public SantaClonsSlotListenersBuilder(ApplicationEventsAggregator applicationEventsAggregator,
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
            : base(applicationEventsAggregator, topPanelController, screenFactory, cancellationToken, screen,
                componentManager, currentSlot, gameSubTypeId, name, raiseToTop, eventAggregator)
        {
            // The three configs are changed in place. Any setting the base constructor made that
            // is not touched here keeps its base value.
            EndOfFreeSpinConfig.NeedCenterVertical = true;
            EndOfFreeSpinConfig.Fade = 0.75f;

            StartOfFreeSpinConfig.NeedCenterVertical = true;
            StartOfFreeSpinConfig.Fade = 0.75f;

            PaytableConfig.NeedCenterVertical = true;
            PaytableConfig.Fade = 0.75f;
        }

        #endregion

        #region Protected

        #region Overrides of SlotListenersBuilder

        /// <summary>
        /// The base version is not called, so this one listener is all this step adds.
        /// </summary>
        protected override void BuildMegaBigWinPopupListeners()
        {
            var customExtraWin = new CustomExtraWinListener(_componentManager,
                _screenFactory,
                _screen,
                _cancellationToken,
                _currentSlot,
                _gameSubTypeId,
                _eventAggregator)
            {
                TitleSharing = "Ho Ho Ho! First 5 clickers get 1000 coins!"
            };
            // Only vertical centering is set after construction; the other popup config settings
            // stay as the listener created them.
            customExtraWin.PopupConfig.NeedCenterVertical = true;
            _listeners.Add(customExtraWin);
        }

        #endregion

        #endregion
    }
}
