using System;
using System.Collections.Generic;
using System.Linq;
using Plugin.Common.Slot.Slot.Slot77;
using ReelsEngine;

namespace Plugin.Common.Slot.Slot.Slot101
{
    #region usings

    #endregion

    internal class MobyDickEnumerator : SymbolEnumerator, IIconEnumerator
    {
        private readonly MobyDickSlotParams _slotParams;
        private readonly List<int> _stackedIcons;
        private readonly StackedMap _stackedMap;
        private readonly Func<int, int> _correction;
        /// <summary>
        /// Per reel, the enumeration id after which stacked icons from the base enumerator are
        /// corrected. It starts at 0, and uint.MaxValue switches the guard off for that reel.
        /// </summary>
        private readonly uint[] _overstack;

        public MobyDickEnumerator(int reelCount, int lineCount, List<Symbol> symbols, Func<int, int> correctFunction,
                                  MobyDickSlotParams slotParams, int[][] symbolReels = null)
            : base(reelCount, lineCount, symbols, correctFunction, symbolReels)
        {
            _stackedMap = new StackedMap(slotParams);
            _slotParams = slotParams;
            _correction = correctFunction;
            _overstack = new uint[slotParams.SlotColumns];
            _stackedIcons = slotParams.StackedIcons.Select(x => x.IconIndex).ToList();
        }

        public override int GetNext(int reel, uint index)
        {
            // A non-negative icon from the map is returned as is; a negative value means the map
            // has no icon here.
            int stackIcon = _stackedMap.GetNext(reel, index);
            if (stackIcon >= 0)
            {
                return stackIcon;
            }
            int result = base.GetNext(reel, index);
            // Example: _overstack[reel] = 5 and index 6 yields stacked icon 2, so the corrected
            // icon is returned instead. If index 7 then yields 8, the guard becomes uint.MaxValue
            // and 8 is returned. No later index can exceed uint.MaxValue, so the guard stays off.
            if (_overstack[reel] < index)
            {
                if (_stackedIcons.Contains(result))
                {
                    return _correction(reel);
                }
                _overstack[reel] = uint.MaxValue;
            }
            return result;
        }

        public override void SetWinTapes(int reel, IEnumerable<int> tapes)
        {
            List<int> tupplyList = tapes.ToList();
            // ToList makes a new list, so the in-place replacement does not touch the caller's
            // sequence. The base class and the map both receive the corrected list.
            CheckForMysteryWilds(reel, tupplyList);
            base.SetWinTapes(reel, tupplyList);
            _stackedMap.SetWinTapes(reel, tupplyList);
        }

        public void SetMappedWinIndex(int reel, int line, uint enumerationId)
        {
            if (line == 0)
            {
                _overstack[reel] = enumerationId;
            }
            base.SetMappedWinIndex(reel, line, enumerationId);
            _stackedMap.SetMappedWinIndex(reel, line, enumerationId);
        }

        public override void SetInitialReels(List<List<int>> initialReels)
        {
            for (int reel = 0; reel < initialReels.Count; reel++)
            {
                // Replaces icons inside initialReels' own inner lists, so the caller's data
                // changes as well.
                CheckForMysteryWilds(reel, initialReels[reel]);
            }
            base.SetInitialReels(initialReels);
        }

        private void CheckForMysteryWilds(int reel, List<int> icons)
        {
            for (int i = 0; i < icons.Count; i++)
            {
                // Because 14 and 15 each carry two names, every 14 or 15 is replaced here,
                // including WildMysteryIcon and StickyWildIcon.
                if (icons[i] == MobyDickConstants.MysteryCrabIcon || icons[i] == MobyDickConstants.MysteryWhaleIcon)
                {
                    icons[i] = _correctFunction(reel);
                }
            }
        }
    }
}
