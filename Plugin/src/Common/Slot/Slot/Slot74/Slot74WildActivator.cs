/*
 * Wild activator that ignores start and stop requests for the cycle animation and forwards all
 * others to the base class. Each time a wild animation finishes, it reports the reel number
 * through the callback given at construction. The callback receives only the reel index, not the
 * icon position or animation number.
 */
using System;
using System.Collections.Generic;
using Evtero;
using Evtero.Scene;
using ReelsEngine;

namespace Plugin.Common.Slot.Slot.Slot74
{
	class Slot74WildActivator : AdvancedWildActivator
	{
        Action<int> _OnWildAnimationStoped;

        public Slot74WildActivator (SceneObject[][] wilds, IReelAnimationNameConvention nameConvention,
         IEnumerable<IconDescr> wildIndexes, Action<int> OnWildAnimationStoped)
            : base(wilds, nameConvention, wildIndexes)
        {
            // The field starts null, so += here has the same effect as plain assignment.
            _OnWildAnimationStoped += OnWildAnimationStoped;
        }

        public Slot74WildActivator (SceneObject[][] wilds, Vector2D symbolSize, SceneObject animIconHolder,
         IEnumerable<IconDescr> wildIndexes, IReelAnimationNameConvention nameConvention, Action<int> OnWildAnimationStoped)
            : base(wilds, symbolSize, animIconHolder, wildIndexes, nameConvention)
        {
            _OnWildAnimationStoped = OnWildAnimationStoped;
        }

        public override void Start (int reelNum, int iconPosition, int iconIndex, int animationNum)
        {
            // The cycle animation is never started or stopped by this activator.
            if(animationNum == AdvancedWildActivator.CycleAnimation)
            {
                return;
            }

            base.Start (reelNum, iconPosition, iconIndex, animationNum);
        }


        public override void Stop (int reelNum, int iconPosition, int iconIndex, int animationNum)
        {
            if(animationNum == AdvancedWildActivator.CycleAnimation)
            {
                return;
            }

            base.Stop (reelNum, iconPosition, iconIndex, animationNum);
        }

        protected override void OnStoped (int reelNum, int iconPosition, int iconIndex, int animationNum)
        {
            _OnWildAnimationStoped (reelNum);
        }
	}
}
