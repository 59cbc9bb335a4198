/*
 * Restores sticky wilds for this slot. Each restored flat icon index is split into a reel and a
 * row, and where the icon there is a sticky wild id, an entity is created when the action begins.
 */
using System.Collections.Generic;
using Plugin.Common.Slot.Components;
using Plugin.Common.Slot.ReelEngineExtentions;
using Evtero.Actions;

namespace Plugin.Common.Slot.Slot.Slot62
{
    internal class Slot62StickyWildComponent : ReSpinStickyWildComponent
    {        
        public Slot62StickyWildComponent(List<int> stickyWildIndexes) :
            base(stickyWildIndexes) {}

        protected override EmptyAction InitStickyWildAction(List<int> restoredIconsIndexes, List<List<int>> viewReels, EmptyAction action)
        {
            foreach (var n in restoredIconsIndexes)
            {
                var iconIndex = n;
                // Indexes run row by row; with 5 columns, index 7 is reel 2, row 1.
                var reelIndex = iconIndex % _slotParams.SlotColumns;
                var lineIndex = iconIndex / _slotParams.SlotColumns;
                var drawIdx = viewReels[lineIndex][reelIndex];
                if (_stickyWildIndexes.Contains(drawIdx))
                {
                    if (drawIdx < 14)
                    {
                        // Ids below 14 are drawn with an id 12 higher.
                        drawIdx += 12;
                    }
                    action.Beginning += () => _reelsGame.ReelEngine.CreateStickyWildEntity(reelIndex, lineIndex, drawIdx, _reelsGame.ReelEngine.IconModel);
                    // Each match overwrites Duration, so the collect animation of the last
                    // matching icon sets it.
                    action.Duration = _reelsGame.ReelEngine.IconModel.Icon(drawIdx).CollectParallelAction().Duration;
                }
            }
            return action;
        }
    }
}
