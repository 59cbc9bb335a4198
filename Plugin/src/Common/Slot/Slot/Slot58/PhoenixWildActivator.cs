/*
 * A wild activator that swaps a reel symbol for its animated wild. On every start except the cycle
 * animation, it hides the stopped reel entity at that position and has the engine substitute an
 * entity for it. The constructors only pass their arguments to the base activator.
 */
using System.Collections.Generic;
using Evtero;
using Evtero.Entities;
using Evtero.Scene;
using Plugin.Common.Slot.ReelEngineExtentions;
using ReelsEngine;

namespace Plugin.Common.Slot.Slot.Slot58
{
    public class PhoenixWildActivator : AdvancedWildActivator
    {
        public PhoenixWildActivator(SceneObject[][] wilds, IReelAnimationNameConvention nameConvention, IEnumerable<IconDescr> wildIndexes)
            : base(wilds, nameConvention, wildIndexes)
        {
        }

        public PhoenixWildActivator(SceneObject[][] wilds, Vector2D symbolSize, SceneObject animIconHolder, IEnumerable<IconDescr> wildIndexes, IReelAnimationNameConvention nameConvention)
            : base(wilds, symbolSize, animIconHolder, wildIndexes, nameConvention)
        {
        }

        /// <summary>
        /// Does nothing when the engine has no stopped entity at that reel position.
        /// </summary>
        private void SetVisible(int reelIndex, int iconPosition, bool visible)
        {
            var entity = Engine.GetStopedEntity(reelIndex, iconPosition);

            if (entity != null)
            {
                Engine.SetVisible(entity, visible);
            }
        }

        protected override void OnStarted(int reelNum, int iconPosition, int iconIndex, int animationNum)
        {
            // A cycle start follows the intro start in the plan builder, so the symbol has already
            // been hidden and substituted at that point.
            if (animationNum != CycleAnimation)
            {
                SetVisible(reelNum, iconPosition, false);
                Engine.SubstituteEntity(reelNum, iconPosition, iconIndex, 1701);
            }
        }
    }
}
