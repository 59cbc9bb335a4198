/*
 * Variant of the common wild activator component that hands a finished-animation callback down to
 * Slot74WildActivator. Its two constructors mirror the base ones: one takes a resource naming
 * convention, the other explicit wild icon descriptions. Both default to two wilds per reel and a
 * null callback.
 */
using Plugin.Common.Slot.EnvironmentComponents;
using Evtero.Scene;
using ReelsEngine;
using ReelsEngine.BaseGame;
using System.Collections.Generic;
using System;

namespace Plugin.Common.Slot.Slot.Slot74
{
    internal class Slot74WildActivatorComponent : CommonWildActivatorComponent
    {
        Action<int> _OnWildAnimationStoped;

        public Slot74WildActivatorComponent(int slotColumns, IResourceNameConvention resourceConvention,
           int maxWildsPerReel = 2, List<int> wildReelsIndexes = null, Action<int> OnWildAnimationStoped = null)
            : base(slotColumns, resourceConvention, maxWildsPerReel, wildReelsIndexes)
        {
            _OnWildAnimationStoped = OnWildAnimationStoped;
        }

        public Slot74WildActivatorComponent(int slotColumns, IEnumerable<IconDescr> wildIndexes,
            int maxWildsPerReel = 2, List<int> wildReelsIndexes = null, Action<int> OnWildAnimationStoped = null)
            : base(slotColumns, wildIndexes, maxWildsPerReel, wildReelsIndexes)
        {
            _OnWildAnimationStoped = OnWildAnimationStoped;
        }

        protected override IReelAnimationActivator CreateWildActivator(GameEnvironment gameEnvironment, SceneObject[][] wilds, SceneObject animIconHolder, IReelAnimationNameConvention nameConvention = null)
        {
            // Uses the activator overload that takes symbol size and icon holder, passing the wild
            // descriptions held by the base class.
            return new Slot74WildActivator(wilds, gameEnvironment.ReelConfig.SymbolSize, animIconHolder, _wildIndexes, nameConvention, _OnWildAnimationStoped);
        }
    }
}
