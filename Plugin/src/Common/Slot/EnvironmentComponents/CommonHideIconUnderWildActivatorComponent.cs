/*
 * Reuses the wild setup of CommonWildActivatorComponent but returns a HideIconUnderWildActivator,
 * given the same wild objects, symbol size, holder, wild icon descriptions and name convention.
 * Both constructors leave the base defaults in place: two wilds per reel on every column.
 */
using System.Collections.Generic;
using Evtero.Scene;
using Evtero.SceneV2;
using ReelsEngine;
using ReelsEngine.BaseGame;

namespace Plugin.Common.Slot.EnvironmentComponents
{
    public class CommonHideIconUnderWildActivatorComponent :CommonWildActivatorComponent
    {
        public CommonHideIconUnderWildActivatorComponent(int slotColumns, IResourceNameConvention resourceConvention) : base(slotColumns, resourceConvention)
        {
        }

        public CommonHideIconUnderWildActivatorComponent(int slotColumns, IEnumerable<IconDescr> wildIndexes) : base(slotColumns, wildIndexes)
        {
        }

        protected override IReelAnimationActivator CreateWildActivator(GameEnvironment gameEnvironment, SceneObject[][] wilds, SceneObject animIconHolder, IReelAnimationNameConvention nameConvention = null)
        {
            return new HideIconUnderWildActivator(wilds, gameEnvironment.ReelConfig.SymbolSize, animIconHolder, _wildIndexes, nameConvention);
        }
    }
}
