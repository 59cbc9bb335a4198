/*
 * Constructs the slot listener builder for game state machine stages, but all behaviour comes from
 * CommonSlotListenersBuilder.
 */
using System;
using System.Threading;
using BrivaRix.Common.Screens;
using BrivaRix.Common.Stages.Panels;
using Evtero;
using Plugin.Common.Slot;
using ReelsEngine;
using ReelsEngine.BaseGame;
using Slots.Common;

namespace BrivaRix.Common.Stages.Slot.SlotListeners
{
    /// <summary>
    /// Adds nothing to CommonSlotListenersBuilder; it passes every dependency straight to the base
    /// constructor.
    /// </summary>
    internal class GameStateMachineSlotListenersBuilder : CommonSlotListenersBuilder
    {
        /// <summary>
        /// Arguments reach the base constructor in the order they are received here, so adding or
        /// reordering a parameter must be matched in both lists.
        /// </summary>
        public GameStateMachineSlotListenersBuilder(
            ApplicationEventsAggregator applicationEventsAggregator,
            TopPanelControllerBase topPanelController,
            ScreenFactory screenFactory,
            CancellationToken cancellationToken,
            IViewContext screen,
            IComponentManager componentManager,
            GraphicsSlotGame<BaseReelsGame> currentSlot, 
            int gameSubTypeId,
            string name,
            Action raiseToTop,
            IEventAggregator eventAggregator
        )
            : base(applicationEventsAggregator, topPanelController, screenFactory, cancellationToken, 
            screen, componentManager, currentSlot, gameSubTypeId, name, raiseToTop, eventAggregator)
        {
        }
    }
}
