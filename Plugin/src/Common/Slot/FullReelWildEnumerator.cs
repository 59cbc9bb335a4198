/*
 * Wild enumerator that reports icon position 0 for every line index and wild count.
 */
using ReelsEngine;

namespace Plugin.Common.Slot
{
    internal class FullReelWildEnumerator : BaseWildEnumerator
    {
        public FullReelWildEnumerator(int wildSize)
            : base(wildSize)
        {
        }

        public override int GetIconPosition(int lineIndex, int wildCount)
        {
            return 0;
        }
    }
}
