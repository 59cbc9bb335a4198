/*
 * Shows the big-win presentation only when the win exceeds seven times bet times lines: a bet of 2
 * on 10 lines needs more than 140.
 */
using ReelsEngine;

namespace Plugin.Common.Slot.Slot.Slot94
{
    internal class RespinBigWinComponent : BigWinComponent
    {
        private const int MIN_WIN_FACTOR = 7;

        public override void Run(Awaiter<bool> awaiter)
        {
            var spinResult = _responseWrapper.SpinGameResponse.spinResult;
            if (spinResult.winAmount > spinResult.bet.value * spinResult.linesCount * MIN_WIN_FACTOR)
            {
                base.Run(awaiter);
            }
        }
    }
}
