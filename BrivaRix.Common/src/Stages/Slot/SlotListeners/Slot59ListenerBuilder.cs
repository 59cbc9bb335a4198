/*
 * Builds the listener set for slot 59 on the state-machine builder. The constructor turns off
 * centering over the slot for the free spin popups and makes vertical centering depend on whether
 * the device is an iPad. It sets a 0.8 fade for those popups and the paytable. The popup listeners
 * gain an extra NKindeInRowListener, and the end of free spin step uses a win/lose listener with
 * the builder's end config.
 */
using System.Threading;
using static BrivaRix.Common.Static;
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
    /// 59 slot listeners builder.
    /// </summary>
    internal class Slot59ListenerBuilder : GameStateMachineSlotListenersBuilder
    {
        #region Constructors

        public Slot59ListenerBuilder(ApplicationEventsAggregator applicationEventsAggregator,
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
            // Read once, at construction. On an iPad these popups center vertically; elsewhere the
            // flag is false. PaytableConfig's over-slot flag is left as the base set it.
            EndOfFreeSpinConfig.NeedCenterVertical = DeviceScreen.IsIPad;
            EndOfFreeSpinConfig.Fade = 0.8f;

            StartOfFreeSpinConfig.NeedCenterOverSlot = false;
            StartOfFreeSpinConfig.NeedCenterVertical = DeviceScreen.IsIPad;
            StartOfFreeSpinConfig.Fade = 0.8f;

            PaytableConfig.NeedCenterVertical = DeviceScreen.IsIPad;
            PaytableConfig.Fade = 0.8f;
        }

        #endregion

        #region Overrides of SlotListenersBuilder

        public override void BuildPopupListeners()
        {
            // Base listeners are built first, so the NKindeInRowListener ends up after them in
            // _listeners.
            base.BuildPopupListeners();
            _listeners.Add(new NKindeInRowListener(_componentManager, _screenFactory, _screen, RaiseToTop, _currentSlot, _cancellationToken, _eventAggregator));
        }

        public override void EndOfFreeSpinListerner()
        {
            _listeners.Add(new EndOfFreeSpinLoseWinListener(_screenFactory, _cancellationToken, _screen, RaiseToTop, _currentSlot, _componentManager, _eventAggregator) { PopupConfig = EndOfFreeSpinConfig });
        }

        #endregion
    }
}
