/*
 * Builds the listener set for slot 84 on the state-machine builder. It differs from the base only
 * in its popup configs: the end and start of free spin popups and the paytable skip centering over
 * the slot, center vertically and fade at 0.8. The class overrides no build step, so every
 * listener comes from the base steps.
 */
using System;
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
    /// 84 slot listeners builder.
    /// </summary>
    internal class Slot84ListenersBuilder : GameStateMachineSlotListenersBuilder
    {
        #region Constructors

        public Slot84ListenersBuilder(ApplicationEventsAggregator applicationEventsAggregator,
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
            // The three configs are edited in place, so the objects stay the ones the base created
            // and properties not named here keep the base constructor's values.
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
    }
}
