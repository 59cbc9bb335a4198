/*
 * Wild activator variant for Slot86. It raises the draw order of icons 14 and 28 and reports
 * finished non-cycle animations through a reel-number callback. It also lets callers set the
 * volume of every sound object under a given wild icon's scene object.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using Evtero;
using Evtero.Actions;
using Evtero.Scene;
using ReelsEngine;
using BrivaRix.Common.Utils;

namespace Plugin.Common.Slot.Slot.Slot86
{
    class Slot86WildActivator : AdvancedWildActivator
    {
	    Action<int> OnWildAnimationStoped;
			
		public Slot86WildActivator(SceneObject[][] wilds, IReelAnimationNameConvention nameConvention, IEnumerable<IconDescr> wildIndexes, Action<int> wildStopAction)
            : base(wilds, nameConvention, wildIndexes)
	    {
		    OnWildAnimationStoped = wildStopAction;
	    }

        public Slot86WildActivator(SceneObject[][] wilds, Vector2D symbolSize, SceneObject animIconHolder, IEnumerable<IconDescr> wildIndexes, IReelAnimationNameConvention nameConvention, Action<int> wildStopAction)
            : base(wilds, symbolSize, animIconHolder, wildIndexes, nameConvention)
	    {
		    OnWildAnimationStoped = wildStopAction;
	    }

        protected override void SetIconDrawOrder(int iconIndex, SceneObject iconObject)
        {
            // Other icon indices keep whatever draw order they already have.
            if (iconIndex == 14 || iconIndex == 28)
                iconObject.DrawOrder = 999;
        }

		protected override void OnStoped(int reelNum, int iconPosition, int iconIndex, int animationNum)
		{
			// Cycle animations are skipped, so the callback fires only for other animation
			// numbers. Without a callback, nothing happens.
			if (animationNum != CycleAnimation && OnWildAnimationStoped != null)
	  			OnWildAnimationStoped(reelNum);
		}

        public void SetIconSoundVolume(int reelNum, int iconPosition, int iconIndex, int animationNum, float volume)
        {
            // Returns early for icons missing from the wild descriptors, reels past the wild
            // array, icon indices of 0 or below, and empty reels.
            if (!_wildIndexes.Any(p => p.IconIndex == iconIndex))
                return;

            if (reelNum >= _wilds.Length || iconIndex <= 0)
                return;
            if (_wilds[reelNum] == null)
                return;

            // The index is incremented before the lookup, and the incremented value is also used
            // for the name lookup. For example, icon 3 looks up slot and name for 4.
            int wildIndex = GetWildIndex(_wilds[reelNum], ++iconIndex, iconPosition);
            var sceneObject = _wilds[reelNum][wildIndex];
            if (sceneObject == null)
                return;
            
            var soundParent = sceneObject.FindById<SceneObject>(_nameConvention.GetIconName(iconIndex));
            if (soundParent == null)
                return;

            // Every sound object found under the icon gets the same volume.
            var children = soundParent.FindByType<BaseSoundSceneObject>();
            if (children == null)
                return;

            foreach (var child in children)
                child.SoundModel.Volume = volume;
        }
    }
}
