/*
 * Slot106's end-of-free-spins listener keeps all the behaviour of EndOfFreeSpinListener and
 * replaces only the scene it loads. Its constructor passes every argument unchanged to the base
 * class.
 */
using BrivaRix.Common.Screens;
using Evtero;
using Plugin.Common.Slot;
using ReelsEngine.BaseGame;
using ReelsEngine.EventArgs.FreeSpins;
using Slots.Common;
using System;
using System.Threading;

namespace BrivaRix.Common.Stages.Slot.SlotListeners.Slot106
{
    class Slot106EndOfFreeSpinListener : EndOfFreeSpinListener
    {
        public Slot106EndOfFreeSpinListener(ScreenFactory screenFactory, CancellationToken cancellationToken, IViewContext screen, System.Action onShow, GraphicsSlotGame<BaseReelsGame> currentSlot, IComponentManager componentManager, IEventAggregator eventAggregator) : base(screenFactory, cancellationToken, screen, onShow, currentSlot, componentManager, eventAggregator)
        {
        }

        /// <summary>
        /// The End message is ignored, so every end of free spins in this slot loads the same popup
        /// scene path.
        /// </summary>
        protected override string GetSceneName(End message)
        {
            return "popups/freespins.object";
        }
    }
}
