/*
 * Slot106's start-of-free-spins listener picks a popup scene from the free-spin mode and inherits
 * the rest of the popup flow unchanged.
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
    class Slot106StartOfFreeSpinListener : StartOfFreeSpinListener
    {
        public Slot106StartOfFreeSpinListener(ScreenFactory screenFactory, CancellationToken cancellationToken, IViewContext screen, Action onShow, GraphicsSlotGame<BaseReelsGame> currentSlot, IComponentManager componentManager, IEventAggregator eventAggregator) : base(screenFactory, cancellationToken, screen, onShow, currentSlot, componentManager, eventAggregator){}

        protected override string GetSceneName(Start message)
        {
            // A mode-specific scene is chosen only when CurrentFreeSpins is zero; any other value
            // goes straight to the generic start scene.
            if(message.CurrentFreeSpins == 0)
            {
                // The mode id is mapped onto five scenes by remainder, e.g. mode 7 gives 7 % 5 = 2
                // and the Sheriff scene. A negative id gives a negative remainder, matches no case
                // and falls through to the generic scene.
                switch(message.FreeSpinModeId % 5)
                {
                    case 0:
                        return "popups/start_freespins_Marian.object";
                    case 1:
                        return "popups/start_freespins_Robin.object";
                    case 2:
                        return "popups/start_freespins_Sheriff.object";
                    case 3:
                        return "popups/start_freespins_Tuck.object";         
                    case 4:
                        return "popups/start_sticky_freespins.object";
                }
            }

            return "popups/freespins_start.object";
        }
    }
}
