/*
 * Works out where a wild block sits in a reel and which icon variant shows for it. GetPosition
 * finds the unbroken run of an icon around a row, and GetIconPosition and GetIconIndex build on
 * it. GetIconIndex also pairs alternating doubled icons across neighbouring reels, but only while
 * the footer reports free spins.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using Plugin.Common.Slot.Footer;
using ReelsEngine;

namespace Plugin.Common.Slot.Slot.Slot76
{
    internal class Slot76WildEnumerator : IWildEnumerator
    {
        private readonly Func<FooterComponent> _footerComponent;
        /// <summary>
        /// int.MinValue marks "icon not at that row" and cannot clash with any real position,
        /// including negative ones.
        /// </summary>
        private const int NA = int.MinValue;
        private readonly List<int> _doubledIcons;

        public int WildSize { get; private set; }

        public Slot76WildEnumerator(int wildSize, List<int> doubledIcons, Func<FooterComponent> footerComponent)
        {
            WildSize = wildSize;
            _doubledIcons = doubledIcons;
            _footerComponent = footerComponent;
        }

        public int GetIconPosition(int lineIndex, int wildCount)
            => lineIndex;

        public int GetIconIndex(int icon, int reelIndex, List<List<int>> viewReels)
            => GetIconIndex(icon, reelIndex, 0, viewReels);

        /// <summary>
        /// Falls back to -WildSize when the icon is not at the clamped row.
        /// </summary>
        public int GetIconPosition(int icon, int reel, int line, List<List<int>> viewReels)
        {
            var iconPosition = GetPosition(icon, line, viewReels[reel]);
            return iconPosition != NA ? iconPosition : -WildSize;
        }

        /// <summary>
        /// Only doubled icons during free spins are changed. The walk goes left while each earlier
        /// reel holds the alternating icon at the same position, counting matches. An odd count
        /// returns -1; an even count with the alternating icon at the same position on the next
        /// reel returns icon + 2; otherwise the icon is returned unchanged. Example: list [10, 11]
        /// with 10 at position 1 on reel 2 and 11 at position 1 on reel 1, while reel 0 does not
        /// match: count 1, so -1.
        /// </summary>
        public int GetIconIndex(int icon, int reel, int line, List<List<int>> viewReels)
        {
            if (IsDoubleIcon(icon))
            {
                var iconPosition = GetPosition(icon, line, viewReels[reel]);
                var wildsCount = 0;
                var lastReel = reel - 1;
                var alternativeIcon = GetAlternatingIcon(icon);
                while (iconPosition != NA && lastReel >= 0)
                {
                    if (GetPosition(alternativeIcon, line, viewReels[lastReel]) != iconPosition)
                    {
                        break;
                    }

                    wildsCount++;
                    lastReel--;
                    alternativeIcon = GetAlternatingIcon(alternativeIcon);
                }

                var hasAlternatingIcon =
                    iconPosition != NA &&
                    (reel < viewReels.Count - 1) &&
                    GetPosition(GetAlternatingIcon(icon), line, viewReels[reel + 1]) == iconPosition;

                if (wildsCount % 2 == 0 && hasAlternatingIcon)
                {
                    return icon + 2;
                }

                if (wildsCount % 2 > 0)
                {
                    return -1;
                }
            }

            return icon;
        }

        /// <summary>
        /// Returns the next entry of _doubledIcons, wrapping round, so [10, 11] maps 10 to 11 and
        /// 11 to 10; an icon not in the list gives NA.
        /// </summary>
        private int GetAlternatingIcon(int icon)
        {
            var index = _doubledIcons.IndexOf(icon);
            return index >= 0
                ? _doubledIcons[(index + 1) % _doubledIcons.Count]
                : NA;
        }

        /// <summary>
        /// The row is first clamped into the reel. A reel holding only the icon gives WildSize for
        /// row 2 or above, else 0. Otherwise the run around the row is measured. A run starting
        /// after row 0 returns its start row; one starting at row 0 returns length - WildSize, so
        /// [w,w,x,x] with WildSize 3 gives -1.
        /// </summary>
        private int GetPosition(int icon, int line, IReadOnlyList<int> viewReel)
        {
            line = Math.Max(line, 0);
            line = Math.Min(line, viewReel.Count - 1);
            if (viewReel.All(x => x == icon))
            {
                return line >= 2 ? WildSize : 0;
            }

            if (viewReel[line] != icon)
                return NA;

            var rightBound = line;
            var leftBound = line;

            for (var i = rightBound + 1; i < viewReel.Count && viewReel[i] == icon; i++)
            {
                rightBound = i;
            }

            for (var i = leftBound - 1; i >= 0 && viewReel[i] == icon; i--)
            {
                leftBound = i;
            }

            var length = rightBound - leftBound + 1;
            var position = leftBound;
            return position >= 1 ? position : length - WildSize;
        }

        /// <summary>
        /// Reads the footer through the factory on each call, so the same icon counts as doubled
        /// only while the footer reports free spins.
        /// </summary>
        protected bool IsDoubleIcon(int icon)
        {
            return _footerComponent().Footer.IsFreeSpins && _doubledIcons.Contains(icon);
        }
    }
}
