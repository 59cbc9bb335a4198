using System.Collections.Generic;
using Evtero.Actions;
using ReelsEngine.Lines;

namespace ReelsEngine.ReelsSceneObjects
{
    /// <summary>
    /// Draws the win lines it holds.
    /// </summary>
    public interface IReelsLinesObject
    {
        List<ColoringLine> DrawableLines { get; }

        /// <summary>
        /// The action that adds the lines to those drawn.
        /// </summary>
        AbstractIntervalAction AddLinesToDraw(IEnumerable<ColoringLine> lines);

        /// <summary>
        /// The action that clears the lines drawn.
        /// </summary>
        AbstractIntervalAction ClearLines();
    }
}
