using System.Collections.Generic;

namespace ReelsEngine.BaseGame.ReelNetAPI
{
    /// <summary>
    /// A win line: the line's index and the positions of its winning icons.
    /// </summary>
    public class Line
    {
        public int LineIndex { get; set; }
        public List<int> IconsIndexes { get; set; }
        public long WinAmount { get; set; }
    }
}
