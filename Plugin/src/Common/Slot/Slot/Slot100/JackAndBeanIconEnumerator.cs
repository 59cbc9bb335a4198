/*
 * Symbol enumerator that keeps respin wild values off the reels. GetNext turns the value
 * RespinWildId + 1 into -1 and passes every other value through. SetInitialReels replaces any
 * initial value at or above RespinWildId with the correction function's result for that line, then
 * hands the reels to the base class.
 */
using System;
using System.Collections.Generic;
using ReelsEngine;
using ReelsEngine.BaseGame;

namespace Plugin.Common.Slot.Slot.Slot100
{
    internal class JackAndBeanIconEnumerator : SymbolEnumerator
    {
        private readonly JackAndBeanSlotParams _parameters;

        public JackAndBeanIconEnumerator(int reelCount, int lineCount, List<Symbol> symbols, Func<int, int> correctFunction, JackAndBeanSlotParams parameters, int[][] symbolReels = null)
            : base(reelCount, lineCount, symbols, correctFunction, symbolReels)
        {
            _parameters = parameters;
        }

        public override int GetNext(int reelIndex, uint enumerationIndex)
        {
            var value = base.GetNext(reelIndex, enumerationIndex);

            if (value == _parameters.RespinWildId + 1)
                return -1;

            return value;
        }

        public override void SetInitialReels(List<List<int>> initialReels)
        {
            for (var reel = 0; reel < initialReels.Count; reel++)
            {
                for (var line = 0; line < initialReels[reel].Count; line++)
                {
                    // The caller's lists are edited in place, so the caller also sees the replaced
                    // values.
                    if (initialReels[reel][line] >= _parameters.RespinWildId)
                        initialReels[reel][line] = _correctFunction.Invoke(line);
                }
            }

            base.SetInitialReels(initialReels);
        }
    }
}
