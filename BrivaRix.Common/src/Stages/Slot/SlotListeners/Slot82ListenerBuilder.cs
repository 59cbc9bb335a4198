/*
 * Builds the listener set for slot 82 on the state-machine builder. The constructor sets all three
 * of its popup configs to skip centering over the slot, center vertically and fade at 0.8. The end
 * of free spin step swaps in a win/lose listener that receives the builder's end config.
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
    /// 82 slot listeners builder.
    /// </summary>
    internal class Slot82ListenerBuilder : GameStateMachineSlotListenersBuilder
    {
        #region Constructors

        public Slot82ListenerBuilder(ApplicationEventsAggregator applicationEventsAggregator,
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
            // Configs are edited in place, so settings not named here keep the base constructor's
            // values.
            EndOfFreeSpinConfig.NeedCenterOverSlot = false;
            EndOfFreeSpinConfig.NeedCenterVertical = true;
            EndOfFreeSpinConfig.Fade = 0.8f;

            StartOfFreeSpinConfig.NeedCenterOverSlot = false;
            StartOfFreeSpinConfig.NeedCenterVertical = true;
            StartOfFreeSpinConfig.Fade = 0.8f;

            PaytableConfig.NeedCenterOverSlot = false;
            PaytableConfig.NeedCenterVertical = true;
            PaytableConfig.Fade = 0.8f;
        }

        #endregion

        #region Public

        #region Overrides of SlotListenersBuilder

        public override void EndOfFreeSpinListerner()
        {
            // Passing EndOfFreeSpinConfig applies the constructor's 0.8 fade and centering to this
            // popup. The base version is not called, so this is the only listener this step adds.
            _listeners.Add(new EndOfFreeSpinLoseWinListener(_screenFactory, _cancellationToken, _screen, RaiseToTop, _currentSlot, _componentManager, _eventAggregator) { PopupConfig = EndOfFreeSpinConfig });
        }

        #endregion

        #endregion
    }
}
