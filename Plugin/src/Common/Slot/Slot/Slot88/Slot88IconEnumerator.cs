/*
 * Remaps the icons that the default enumerator returns. Because the class re-declares
 * IIconEnumerator with explicit implementations, calls made through that interface reach these
 * methods. Five of its seven members forward unchanged to the base; GetNext and GetInitial rewrite
 * indexes.
 */
using System;
using System.Collections.Generic;
using ReelsEngine;
using Random = System.Random;

namespace Plugin.Common.Slot.Slot.Slot88
{
    public class Slot88IconEnumerator : DefaultIconEnumerator, IIconEnumerator
    {
        private Random _random = new Random();

        public Slot88IconEnumerator(int reelCount, int lineCount) : base(reelCount, lineCount)
        { }

        void IIconEnumerator.SetInitialReels(List<List<int>> initialReels)
        {
            base.SetInitialReels(initialReels);
        }

        void IIconEnumerator.SetSpinedReels(List<List<int>> spinedReels)
        {
            base.SetSpinedReels(spinedReels);
        }

        int IIconEnumerator.GetNext(int reelIndex, uint entityEnumerationIndex)
        {
            // Clamping comes first, so an index above 16 becomes 16 and never the 13 handled next.
            // Random.Next(6, 13) yields 6 through 12, so 20 maps to 16 and 13 maps to a value such
            // as 9.
            int index = base.GetNext(reelIndex, entityEnumerationIndex);

            if (index > 16)
            {
                index = 16; //Смайл жокея
            }

            if (index == 13)
            {
                index = _random.Next(6, 13); //Иконка Wild_jocker
            }
            
            return index;
        }

        int IIconEnumerator.GetInitial(int reelIndex, uint entityEnumerationIndex)
        {
            int index = base.GetInitial(reelIndex, entityEnumerationIndex);

            // Initial reels are stricter: every index from 13 up, 16 included, is replaced by a
            // random value from 6 through 12.
            if (index >= 13)
            {
                index = _random.Next(6, 13);
            }

            return index;
        }

        void IIconEnumerator.SetWinTapes(int reel, IEnumerable<int> tapes)
        {
            base.SetWinTapes(reel, tapes);
        }

        void IIconEnumerator.SetWinIndex(int reel, int line, int winIndex)
        {
            base.SetWinIndex(reel, line, winIndex);
        }

        void IIconEnumerator.SetMappedWinIndex(int reel, int line, uint enumerationId)
        {
            base.SetMappedWinIndex(reel, line, enumerationId);
        }
    }
}
