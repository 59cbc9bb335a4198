/*
 * Builds the listener set for slot 107 on the state-machine builder. The constructor sets a 0.8
 * fade and vertical centering on the start and end of free spin popups and the paytable. The end
 * of free spin step swaps in a win/lose listener that takes the builder's end config. The mega/big
 * win step adds a custom extra win listener whose description gains a greeting prefix.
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
    /// 107 slot listeners builder.
    /// </summary>
    internal class Slot107ListenersBuilder : GameStateMachineSlotListenersBuilder
    {
        #region Constructors

        public Slot107ListenersBuilder(ApplicationEventsAggregator applicationEventsAggregator,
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
            // Edited in place, so other settings keep the base constructor's values.
            StartOfFreeSpinConfig.Fade = 0.8f;
            EndOfFreeSpinConfig.Fade = 0.8f;
            PaytableConfig.Fade = 0.8f;

            StartOfFreeSpinConfig.NeedCenterVertical = true;
            EndOfFreeSpinConfig.NeedCenterVertical = true;
            PaytableConfig.NeedCenterVertical = true;
        }

        #endregion

        #region Public

        #region Overrides of SlotListenersBuilder

        public override void EndOfFreeSpinListerner()
        {
            // Assigning EndOfFreeSpinConfig here applies the constructor's 0.8 fade and vertical
            // centering to this popup.
            _listeners.Add(new EndOfFreeSpinLoseWinListener(_screenFactory, _cancellationToken, _screen, RaiseToTop, _currentSlot, _componentManager, _eventAggregator) { PopupConfig = EndOfFreeSpinConfig });
        }

        #endregion

        #endregion

        #region Protected

        #region Overrides of SlotListenersBuilder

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

            // Reads the listener's default description and prefixes it. A description of "Big
            // win!" becomes "Woohoo! Big win!", and a null description becomes just "Woohoo! ".
            var desc = customExtraWin.Description;
            customExtraWin.Description = "Woohoo! " + desc;

            _listeners.Add(customExtraWin);
        }

        #endregion

        #endregion
    }
}
