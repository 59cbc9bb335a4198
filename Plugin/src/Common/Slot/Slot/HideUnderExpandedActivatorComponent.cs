/*
 * Specialises CommonWildActivatorComponent so that its wild activators are
 * HideUnderExpandedActivator instances. Each one gets the reel symbol size, the animation holder,
 * the wild indexes and the expanded-wild list.
 */
using System.Collections.Generic;
using System.Linq;
using Evtero.Scene;
using Plugin.Common.Slot.EnvironmentComponents;
using ReelsEngine;
using ReelsEngine.BaseGame;

namespace Plugin.Common.Slot.Slot
{
    public class HideUnderExpandedActivatorComponent : CommonWildActivatorComponent
    {
        private List<int> _expandedWilds;
        /// <summary>
        /// This overload leaves _expandedWilds null, so the activators it creates never hide reel
        /// entities.
        /// </summary>
        public HideUnderExpandedActivatorComponent(int slotColumns, IResourceNameConvention resourceConvention)
            : base(slotColumns, resourceConvention, 2)
        {
        }
        public HideUnderExpandedActivatorComponent(int slotColumns, IEnumerable<IconDescr> wildIndexes, List<int> expandedWilds = null)
            : base(slotColumns, wildIndexes, 2)
        {
            // With no list given, every wild index counts as expanded. The activator compares
            // against iconIndex - 1, so entries match icons one higher.
            _expandedWilds = expandedWilds ?? wildIndexes.Select(x => x.IconIndex).ToList();
        }

        protected override IReelAnimationActivator CreateWildActivator(GameEnvironment gameEnvironment, SceneObject[][] wilds, SceneObject animIconHolder, IReelAnimationNameConvention nameConvention = null)
        {
            return new HideUnderExpandedActivator(wilds, gameEnvironment.ReelConfig.SymbolSize, animIconHolder, _wildIndexes, nameConvention, _expandedWilds);
        }

    }

}
