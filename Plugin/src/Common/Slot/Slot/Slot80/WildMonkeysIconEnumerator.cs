/*
 * Before win tapes and initial reels reach the base enumerator, every banana peel wild id in them
 * is replaced with a random low icon id.
 */
using System;
using System.Collections.Generic;
using ReelsEngine;

namespace Plugin.Common.Slot.Slot.Slot80
{
    internal class WildMonkeysIconEnumerator : DefaultIconEnumerator
    {
        /// <summary>
        /// A single static Random is shared by all instances.
        /// </summary>
        private static readonly Random _rnd = new Random();

        private const int START_ICON_INDEX = 3;
        private const int END_ICON_INDEX = 11;

        public WildMonkeysIconEnumerator(int reelCount, int lineCount)
            : base(reelCount, lineCount)
        {
        }

        static int GetRandimLowIconIndex()
        {
            // The upper bound of Random.Next is exclusive, so results range from 3 to 10.
            return _rnd.Next(START_ICON_INDEX, END_ICON_INDEX);
        }

        public override void SetWinTapes(int reel, IEnumerable<int> tapes)
        {
            // The tapes are copied, so the caller's sequence is left untouched. SetInitialReels,
            // by contrast, edits the given lists in place.
            var reelTapes = new List<int>(tapes);
            for (var i = 0; i < reelTapes.Count; i++)
            {
                CheckForIconsTransformed(reelTapes, i);
            }
            base.SetWinTapes(reel, reelTapes);
        }

        static void CheckForIconsTransformed(IList<int> icons, int i)
        {
            if (WildMonkeysConstants.BANANA_PEEL_WILD_INDEX== icons[i])
            {
                icons[i] = GetRandimLowIconIndex();
            }
        }

        public override void SetInitialReels(List<List<int>> initialReels)
        {
            foreach (var reel in initialReels)
            {
                for (var i = 0; i < reel.Count; i++)
                {
                    CheckForIconsTransformed(reel, i);
                }
            }
            base.SetInitialReels(initialReels);
        }
    }
}
