/*
 * Converts reel icon indexes for the big-video activator: indexes in the duplicate set are folded
 * back by the shared offset, and every result is then raised by one. All other behaviour,
 * including construction, comes from BigVideoActivator.
 */
using System.Linq;
using BrivaRix.Common.Utils;
using Evtero.Actions;
using ReelsEngine;
using XLog;
using ReelsEngine.BaseGame;
using ReelsEngine.BaseGame.ReelNetAPI;
using System;
using Evtero.Entities;
using ReelsEngine.Components;
using Evtero;
using Evtero.Scene;

namespace Plugin.Common.Slot.Slot.Slot87
{
    class WildGrizzlyBigVideoActivator : BigVideoActivator
    {
        public WildGrizzlyBigVideoActivator(ReelEngine engine, LoadContext context, SceneObject bigVideoHolder)
            : base(engine, context, bigVideoHolder)
        {
        }

        /// <summary>
        /// Duplicate indexes 14 to 22 fold back by 11 before adding 1, e.g. 14 gives 4 and 5 gives
        /// 6.
        /// </summary>
        protected override int GetCorrectedIconIndex(int iconIndex)
        {
            // Because the fold comes first, an index and its duplicate give the same value.
            return (WildGrizzlyConstants.DubleIcons.Contains(iconIndex) ? iconIndex - WildGrizzlyConstants.DubleIconsOffset : iconIndex) + 1;
        }
    }
}
