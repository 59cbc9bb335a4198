/*
 * Treats the animation-only engine as inactive and uses the base rule for every other engine.
 */
using System.Collections.Generic;
using Plugin.Common.Slot.MultiEngine;

namespace Plugin.Common.Slot.Slot.Slot107
{
    internal class CheeseBurgerGameStateMachineComponent : MultiEngineGameStateMachineComponent
    {
        protected override bool IsEngineActive(int index, List<List<int>> viewReels)
        {
            return index != CheeseBurgerConstants.AnimEngineIndex && base.IsEngineActive(index, viewReels);
        }
    }
}
