/*
 * Adapts the long-icon enumerator to the Mermaid Fantasy layout. GetNext maps long-icon ids to
 * their base drawable, blanks stacked scatters, and replaces ids that are not valid icons with
 * random ones. SetWinTapes collapses runs of girl or scatter icons into one long icon and records
 * per reel how many cells above the visible area it covers. SetMappedWinIndex uses that record
 * after the last visible row to fill the cells above. SetWinTapes must run for a reel before
 * SetMappedWinIndex, and SymbolPlacementSystem must be assigned first.
 */
using System.Collections.Generic;
using System.Linq;
using Plugin.Common.Slot.LongIcons;
using ReelsEngine;
using ReelsEngine.BaseGame;
using ReelsEngine.BaseGame.Config;
using ReelsEngine.Systems;

namespace Plugin.Common.Slot.Slot.Slot90
{
    internal class MermaidFantasyIconEnumerator : LongIconEnumerator, ISymbolPlacementSystemAware
    {
        private readonly int _offset;
        private readonly List<int> _longIconIndexes;
        private readonly int[] _longWinPositions;

        public MermaidFantasyIconEnumerator(int reelCount, int lineCount, List<IconDescr> longIcons, int offset) :
            base(reelCount, lineCount, longIcons)
        {
            // _offset counts the cells filled above the visible area, plus one: an offset of 4
            // gives 5, so SetMappedWinIndex visits ids enumerationId − 1 down to enumerationId −
            // 4.
            _offset = offset + 1;
            _longIconIndexes = longIcons.Select(icon => icon.IconIndex).ToList();
            _longWinPositions = new int[reelCount];
        }

        public SymbolPlacementSystem SymbolPlacementSystem { get; set; }

        /// <summary>
        /// True if index falls within any long icon's segment range, from its base id to base +
        /// Length − 1.
        /// </summary>
        private bool ValidateIconIndex(int index)
        {
            foreach (var icon in longIcons)
            {
                for (var k = 0; k < icon.Length; k++)
                {
                    if (LongIconLineUtils.GetLongIconIndex(icon.IconIndex) + k == index)
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        public override int GetNext(int reelIndex, uint enumerationIndex)
        {
            var nextindex = base.GetNext(reelIndex, enumerationIndex);
            if (_longIconIndexes.Contains(nextindex))
            {
                nextindex = LongIconLineUtils.GetLongIconIndex(nextindex);
            }

            // The enumeration entry after this one is read into prev. If it is also a scatter, in
            // either form, this cell becomes -1, so no two scatters are stacked.
            if (nextindex == LongIconLineUtils.GetLongIconIndex(MermaidFantasyConstats.SCATTER_INDEX))
            {
                var prev = base.GetNext(reelIndex, enumerationIndex + 1);
                if (LongIconLineUtils.GetLongIconIndex(prev) == nextindex || prev == MermaidFantasyConstats.SCATTER_INDEX)
                {
                    return -1;
                }
                // A scatter base is kept only if the entry before it is a scatter, -1, or the
                // second scatter segment; otherwise, and at index 0, a random icon is used.
                if (enumerationIndex > 0)
                {
                    var prevIndex = base.GetNext(reelIndex, enumerationIndex - 1);
                    if (prevIndex != MermaidFantasyConstats.SCATTER_INDEX &&
                        prevIndex != -1 &&
                        prevIndex != LongIconLineUtils.GetLongIconIndex(MermaidFantasyConstats.SCATTER_INDEX) + 1)
                    {
                        return MermaidFantasyUtils.GetRandomIndex();
                    }
                }
                else
                {
                    return MermaidFantasyUtils.GetRandomIndex();
                }
            }
            // Ids above MAX_ICON_INDEX stay only if they are long-icon segments; any other id
            // becomes a random icon.
            nextindex = nextindex <= MermaidFantasyConstats.MAX_ICON_INDEX || ValidateIconIndex(nextindex)
                            ? nextindex
                            : MermaidFantasyUtils.GetRandomIndex();
            return nextindex;
        }

        public override void SetWinTapes(int reel, IEnumerable<int> tapes)
        {
            // Each call resets the reel's long-win record, so a tape with no qualifying run leaves
            // 0.
            _longWinPositions[reel] = 0;
            var winTapes = tapes.ToList();
            for (var i = 0; i < winTapes.Count; i++)
            {
                // Free-spin wilds are shown as ordinary wilds in win tapes.
                if (winTapes[i] == MermaidFantasyConstats.FRESPINS_WILD_INDEX)
                {
                    winTapes[i] = MermaidFantasyConstats.ORDINARY_WILD_INDEX;
                }
            }
            for (var i = 0; i < winTapes.Count; i++)
            {
                var iconIndex = winTapes[i];
                var isShortReel = MermaidFantasyConstats.SHORT_REELS.Contains(reel);
                // A run starts at a girl icon off the short reels, or at a scatter on any reel. It
                // is collapsed only when i > 0 and the previous entry differs, so a run that
                // starts at index 0 is left as is.
                if ((MermaidFantasyConstats.GIRL_INDEXES.Contains(iconIndex) && !isShortReel) ||
                    (iconIndex == MermaidFantasyConstats.SCATTER_INDEX))
                {
                    if (i > 0 && winTapes[i - 1] != iconIndex)
                    {
                        int nextIndex = i + 1;
                        // Repeats after the run's first cell become -1, leaving one cell to carry
                        // the long icon.
                        while ((nextIndex) < winTapes.Count && winTapes[nextIndex] == iconIndex)
                        {
                            winTapes[nextIndex] = -1;
                            nextIndex++;
                        }
                        if (iconIndex == MermaidFantasyConstats.SCATTER_INDEX)
                        {
                            // A scatter run that reaches the end of the tape marks one extra cell
                            // above to keep blank.
                            if (nextIndex == winTapes.Count)
                            {
                                _longWinPositions[reel] = 1;
                            }
                        }
                        else
                        {
                            // For girls, the record is _offset minus the run length: with _offset
                            // 5 and a three-cell run starting at i = 2 (nextIndex 5), it is 2.
                            _longWinPositions[reel] = _offset - (nextIndex - i);
                        }
                    }
                }
            }
            base.SetWinTapes(reel, winTapes);
        }

        public override void SetMappedWinIndex(int reel, int line, uint enumerationId)
        {
            // Rows past the visible lines are ignored.
            if (line >= lineCount) return;
            base.SetMappedWinIndex(reel, line, enumerationId);

            // Only after the last visible row is mapped are the cells above it filled.
            if (line + 1 == lineCount)
            {
                for (var i = -1; i > -_offset; i--)
                {
                    var id = (uint)(enumerationId + i);
                    var index = base.GetNext(reel, id);
                    // Long-icon ids found above are placed as their base drawable.
                    if (_longIconIndexes.Contains(index))
                    {
                        SymbolPlacementSystem.SetDrawableId(LongIconLineUtils.GetLongIconIndex(index), reel,id);
                    }

                    // Any other id below 100 is blanked within _longWinPositions + 1 cells above
                    // and randomised beyond that. With a value of 2, i = −1 and −2 become -1, and
                    // i = −3 and −4 become random icons. Ids of 100 or more that are not long
                    // icons are left unchanged.
                    if (!_longIconIndexes.Contains(index) && index < 100)
                    {
                        if (_longWinPositions[reel] + 1 > -i)
                        {
                            SymbolPlacementSystem.SetDrawableId(-1, reel, id);
                        }
                        else 
                        {
                            SymbolPlacementSystem.SetDrawableId(MermaidFantasyUtils.GetRandomIndex(), reel, id);
                        }
                    }
                }
            }
        }
    }
}
