/*
 * Lets duplicate icon indexes reuse the graphics and sounds of their base icons. Icon and
 * GetIconSound fold indexes in the duplicate set back by the shared offset before calling
 * DefaultIconModel, and pass other indexes through. The constructor only forwards its arguments.
 */
using System;
using System.Collections.Generic;
using Evtero.Entities;
using Evtero.Scene;
using Evtero;
using ReelsEngine;
using ReelsEngine.Components;
using Evtero.Actions;
using XLog;

namespace Plugin.Common.Slot.Slot.Slot87
{
    class WildGrizzlyIconModel : DefaultIconModel
    {
        public WildGrizzlyIconModel(SceneObject icons, SceneObject soundsScene, IIconNameConvention nameConvention, List<IconDescr> longIcons, params FastString[] animationNames)
            :base(icons, soundsScene, nameConvention, longIcons, animationNames)
        {}

        /// <summary>
        /// Duplicate indexes 14 to 22 reuse the graphics of index minus 11, e.g. 17 uses 6. Other
        /// indexes pass through.
        /// </summary>
        public override SceneObject Icon(int iconIndex, bool animated, int reelIndex = 0)
        {
            // Only the index is folded; animated and reelIndex pass through unchanged, so a
            // duplicate draws its base icon's graphics for the same reel.
            return !WildGrizzlyConstants.DubleIcons.Contains(iconIndex) ? 
                base.Icon(iconIndex, animated, reelIndex) : 
                base.Icon(iconIndex - WildGrizzlyConstants.DubleIconsOffset, animated, reelIndex);        
        }

        public override BaseSoundSceneObject GetIconSound(int iconIndex)
        {
            // Sounds follow the same folding as Icon.
            return !WildGrizzlyConstants.DubleIcons.Contains(iconIndex) ? 
                base.GetIconSound(iconIndex) : 
                base.GetIconSound(iconIndex - WildGrizzlyConstants.DubleIconsOffset);
        }
    }
}
