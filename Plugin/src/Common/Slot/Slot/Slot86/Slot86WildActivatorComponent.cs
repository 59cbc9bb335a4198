/*
 * Wild activator component for Slot86. It stores an optional wild-stop callback and passes it,
 * together with the reel symbol size, to each Slot86WildActivator it creates. The two constructors
 * differ only in whether wilds come from a resource convention or from explicit icon descriptors.
 */
using System;
using Evtero;
using Evtero.Scene;
using Plugin.Common.Slot.EnvironmentComponents;
using ReelsEngine;
using ReelsEngine.BaseGame;
using System.Collections.Generic;

namespace Plugin.Common.Slot.Slot.Slot86
{
    class Slot86WildActivatorComponent : CommonWildActivatorComponent
    {
        Action<int> OnWildAnimationStoped;
        public Slot86WildActivatorComponent(int slotColumns, IResourceNameConvention resourceConvention, int maxWildsPerReel = 2, List<int> wildReelsIndexes = null, Action<int> wildStopAction = null)
            : base(slotColumns, resourceConvention, maxWildsPerReel, wildReelsIndexes)
        {
            OnWildAnimationStoped = wildStopAction;
        }

        public Slot86WildActivatorComponent(int slotColumns, IEnumerable<IconDescr> wildIndexes, int maxWildsPerReel = 2, List<int> wildReelsIndexes = null, Action<int> wildStopAction = null)
            : base(slotColumns, wildIndexes, maxWildsPerReel, wildReelsIndexes)
        {
            OnWildAnimationStoped = wildStopAction;
        }

        protected override IReelAnimationActivator CreateWildActivator(GameEnvironment gameEnvironment, SceneObject[][] wilds, SceneObject animIconHolder, IReelAnimationNameConvention nameConvention = null)
        {
            // The callback is read at creation time, so it must be given to the constructor. When
            // none is given it stays null, and Slot86WildActivator checks for null before calling
            // it.
            return new Slot86WildActivator(wilds, gameEnvironment.ReelConfig.SymbolSize, animIconHolder, _wildIndexes, nameConvention, OnWildAnimationStoped);
        }
    }
}
