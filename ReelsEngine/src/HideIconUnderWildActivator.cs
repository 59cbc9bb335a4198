/*
 * Extends the advanced wild activator so that the stopped reel entity under a wild is hidden while
 * the wild animates and shown again when it stops. Visibility goes through the Engine property, so
 * it must be set before Start or Stop reach these hooks.
 */
using System.Collections.Generic;
using Evtero;
using Evtero.Scene;

namespace ReelsEngine
{
    public class HideIconUnderWildActivator : AdvancedWildActivator
    {
        public HideIconUnderWildActivator(SceneObject[][] wilds, IReelAnimationNameConvention nameConvention, IEnumerable<IconDescr> wildIndexes)
            : base(wilds, nameConvention, wildIndexes)
        {
        }

        public HideIconUnderWildActivator(SceneObject[][] wilds, Vector2D symbolSize, Evtero.Scene.SceneObject animIconHolder, 
			IEnumerable<IconDescr> wildIndexes, IReelAnimationNameConvention nameConvention)
			: base(wilds, symbolSize, animIconHolder, wildIndexes, nameConvention)
        {
        }

        #region Overrides of AdvancedWildActivator

        /// <summary>
        /// Does nothing when the engine reports no stopped entity at that reel and position.
        /// </summary>
        void SetVisible(int reelIndex, int iconPosition, bool visible)
        {
            var e = Engine.GetStopedEntity(reelIndex, iconPosition);
            if (e != null)
            {
                Engine.SetVisible(e, visible);
            }
        }

        protected override void OnStarted(int reelNum, int iconPosition, int iconIndex, int animationNum)
        {
            base.OnStarted(reelNum, iconPosition, iconIndex, animationNum);
            // Hidden only after the base hook, so the wild's events have already been posted by
            // Start.
            SetVisible(reelNum, iconPosition, false);
        }

        protected override void OnStoped(int reelNum, int iconPosition, int iconIndex, int animationNum)
        {
            base.OnStoped(reelNum, iconPosition, iconIndex, animationNum);
            // Restores the entity hidden in OnStarted at the same reel and position.
            SetVisible(reelNum, iconPosition, true);
        }

        #endregion
    }
}
