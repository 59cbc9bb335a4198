using System.Collections.Generic;
using ReelsEngine.Lines;

namespace ReelsEngine.ReelsSceneObjects
{
    /// <summary>
    /// Draws the win lines it holds.
    /// </summary>
    public interface IReelsLinesObject
    {
        List<ColoringLine> DrawableLines { get; }

        void AddLinesToDraw(IEnumerable<ColoringLine> lines);

        void ClearLines();
    }
}
