/*
 * A wild activator that hides stopped reel entities under a wild while its cycle animation plays.
 * It then shows them again when an animation stops. Hiding applies only when the wild's icon index
 * minus one is in the expanded list.
 */
using System;
using System.Collections.Generic;
using Evtero;
using Evtero.Scene;
using ReelsEngine;
using ReelsEngine.BaseGame;

namespace Plugin.Common.Slot.Slot
{
    public class HideUnderExpandedActivator : AdvancedWildActivator
    {
        /// <summary>
        /// May be null, in which case OnStarted never hides anything.
        /// </summary>
        private List<int> _expandedWilds;
        public HideUnderExpandedActivator(SceneObject[][] wilds, IReelAnimationNameConvention nameConvention, IEnumerable<IconDescr> wildIndexes, List<int> expandedWilds)
            : base(wilds, nameConvention, wildIndexes)
        {
            _expandedWilds = expandedWilds;
        }

        public HideUnderExpandedActivator(SceneObject[][] wilds, Vector2D symbolSize, SceneObject animIconHolder, IEnumerable<IconDescr> wildIndexes, IReelAnimationNameConvention nameConvention, List<int> expandedWilds)
            : base(wilds, symbolSize, animIconHolder, wildIndexes, nameConvention)
        {
            _expandedWilds = expandedWilds;
        }

        /// <summary>
        /// Applies visibility to each stopped entity in rows 0 to LineCount-1 of the reel, so the
        /// whole reel column changes, not just iconPosition. Null entities are skipped.
        /// </summary>
        void SetVisible(int reelIndex, int iconPosition, bool visible)
        {
            for (var j = 0; j < Engine.ReelConfig.LineCount; j++)
            {
                var entity = Engine.GetStopedEntity(reelIndex, j);

                if (entity != null)
                {
                    Engine.SetVisible(entity, visible);
                }
            }
        }

        protected override void OnStarted(int reelNum, int iconPosition, int iconIndex, int animationNum)
        {
            base.OnStarted(reelNum, iconPosition, iconIndex, animationNum);

            if (animationNum == CycleAnimation)
            {
                var entity = Engine.GetStopedEntity(reelNum, iconPosition);

                // The lookup uses iconIndex - 1, so an icon index of 3 matches the list entry 2.
                if (_expandedWilds != null && _expandedWilds.Contains(iconIndex - 1))
                {
                    SetVisible(reelNum, iconPosition, false);                
                }
            }
        }

        /// <summary>
        /// Restores visibility on the reel for any animation number, whether or not it was hidden
        /// before.
        /// </summary>
        protected override void OnStoped(int reelNum, int iconPosition, int iconIndex, int animationNum)
        {
            base.OnStoped(reelNum, iconPosition, iconIndex, animationNum);

            SetVisible(reelNum, iconPosition, true);
        }
    }
}
