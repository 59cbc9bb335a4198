using System.Collections.Generic;

namespace ReelsEngine
{
    public class BaseWildEnumerator : IWildEnumerator
    {
        public int WildSize { get; set; }

        public BaseWildEnumerator(int wildSize)
        {
            this.WildSize = wildSize;
        }

        #region Implementation of IWildEnumerator

        /// <summary>
        /// Only line 0 moves, up by the missing wild rows, e.g. size 3 with 2 wilds gives -1; other
        /// lines keep their index.
        /// </summary>
        public virtual int GetIconPosition(int lineIndex, int wildCount)
        {
            var diff = WildSize - wildCount;
            return lineIndex == 0 ? lineIndex - diff : lineIndex;
        }

        public virtual int GetIconIndex(int icon, int reelIndex, List<List<int>> viewReels)
        {
            return icon;
        }

        #endregion
    }
}
