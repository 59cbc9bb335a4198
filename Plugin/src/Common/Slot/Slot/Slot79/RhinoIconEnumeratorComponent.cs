/*
 * Icon enumerator whose initial reels come from the base config, with every bonus icon replaced by
 * a randomly chosen icon from the custom free-spin set.
 */
#region Using Directives

using System;
using System.Collections.Generic;
using ReelsEngine;
using ReelsEngine.BaseGame.ReelNetAPI;

#endregion

namespace Plugin.Common.Slot.Slot.Slot79
{
    internal class RhinoIconEnumeratorComponent : GameConfigIconEnumeratorComponent
    {
        public RhinoIconEnumeratorComponent() : base(new ShiftIconsConfigReelsPreparer())
        {
        }

        protected override List<List<int>> GetInitialReels
        {
            get
            {
                Random random = new Random();
                // The list from the base getter is changed in place and returned, and each access
                // makes new random picks.
                var viewReels = base.GetInitialReels;
                for (int r = 0; r < viewReels.Count; r++)
                {
                    for (int i = 0; i < viewReels[r].Count; i++)
                    {
                        if (RhinoConstants.BONUS_ICONS.Contains(viewReels[r][i]))
                        {
                            viewReels[r][i] = 
                                RhinoConstants.CUSTOM_ON_FS_ICONS[random.Next(RhinoConstants.CUSTOM_ON_FS_ICONS.Count)];
                        }
                    }
                }
                return viewReels;
            }
        }
    }
}
