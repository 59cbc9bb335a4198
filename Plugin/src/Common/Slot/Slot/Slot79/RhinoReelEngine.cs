/*
 * Reel engine that rewrites the tapes passed to Stop while the slot is in regular free spins. Each
 * icon from the custom free-spin set has its id raised by 14 before the base engine stops the
 * reel.
 */
#region Using Directives

using System.Collections.Generic;
using Evtero;
using ReelsEngine;
using ReelsEngine.ReelsSceneObjects;
using Plugin.Common.Slot.Common.Infra;

#endregion

namespace Plugin.Common.Slot.Slot.Slot79
{
    internal class RhinoReelEngine : ReelEngine
    {
        private readonly SlotStateProvider _slotState;

        public RhinoReelEngine(Game game, IReelsIconsObject iconRenderObject, IReelsIconsObject animIconRenderObject, IIconModel iconModel, IReelsConfig config, IIconEnumerator iconEnumerator,
            SlotStateProvider slotState)
            : base(game, iconRenderObject, animIconRenderObject, iconModel, config, iconEnumerator)
        {
            _slotState = slotState;
        }

        public override void Stop(int reelIndex, IEnumerable<int> winTapes)
        {
            base.Stop(reelIndex, _slotState.IsRegularFreespins ? PrepareWinTapes(winTapes) : winTapes);
        }

        private IEnumerable<int> PrepareWinTapes(IEnumerable<int> winTapes)
        {
            // Works on a copy so the caller's sequence stays unchanged. For example, an id x in
            // the set becomes x + 14.
            var newTapes = new List<int>(winTapes);
            for (int i = 0; i < newTapes.Count; i++)
            {
                if (RhinoConstants.CUSTOM_ON_FS_ICONS.Contains(newTapes[i]))
                {
                    newTapes[i] += 14;
                }
            }
            return newTapes;
        }
    }
}
