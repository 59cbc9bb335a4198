/*
 * Supplies the Slot76 wild activator to the common wild activator component: construction passes
 * straight to the base, defaulting to two wilds per reel, and CreateWildActivator builds a
 * Slot76WildActivator from the wild scene objects, the reel config's symbol size, the icon holder,
 * the base's wild indexes and the naming convention.
 */
using ReelsEngine;
using ReelsEngine.BaseGame;
using System.Collections.Generic;
using Evtero.Scene;
using Plugin.Common.Slot.EnvironmentComponents;

namespace Plugin.Common.Slot.Slot.Slot76
{
    internal class Slot76WildActivatorComponent : CommonWildActivatorComponent
    {
        public Slot76WildActivatorComponent(int slotColumns, IEnumerable<IconDescr> wildIndexes, int maxWildsPerReel = 2, List<int> wildReelsIndexes = null)
            : base(slotColumns, wildIndexes, maxWildsPerReel, wildReelsIndexes)
        { }

        protected override IReelAnimationActivator CreateWildActivator(GameEnvironment gameEnvironment, SceneObject[][] wilds, SceneObject animIconHolder, IReelAnimationNameConvention nameConvention = null)
        {
            return new Slot76WildActivator(wilds, gameEnvironment.ReelConfig.SymbolSize, animIconHolder, _wildIndexes, nameConvention);
        }
    }
}
