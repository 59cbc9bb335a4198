using System.Collections.Generic;
using ReelsEngine.Lines;

namespace ReelsEngine.BaseGame
{
    /// <summary>
    /// One step of a win presentation: the lines drawn, the icons animated and the reels whose
    /// wilds play.
    /// </summary>
    public class AnimationLinesDataItem
    {
        public AnimationLinesDataItem()
        {
            LinesBatch = new List<ColoringLine>();
            IconsBatch = new List<IconIndex>();
            Wilds = new List<int>();
        }

        public List<ColoringLine> LinesBatch { get; private set; }

        public List<IconIndex> IconsBatch { get; private set; }

        public List<int> Wilds { get; private set; }
    }
}
