using Evtero;
using Evtero.Graphics;

namespace ReelsEngine.Lines
{
    /// <summary>
    /// A line shape with the colour it is drawn in.
    /// </summary>
    public class ColoringLine
    {
        public ColoringLine(Color color, Polyline line)
        {
            Color = color;
            Line = line;
        }

        /// <summary>
        /// A copy with its own colour, sharing the shape.
        /// </summary>
        public ColoringLine(ColoringLine other) : this(other.Color, other.Line)
        {
        }

        public Color Color { get; set; }

        public Polyline Line { get; private set; }
    }
}
