using Evtero.Graphics;

namespace ReelsEngine.Lines
{
    /// <summary>
    /// The win lines of a slot: the drawn line and its polyline, by line index.
    /// </summary>
    public interface ILineModel
    {
        int LineCount { get; }

        ColoringLine GetLine(int index);

        PolylineData GetLineData(int index);

        ColoringLine GetSymbolBoundLine(int index);

        PolylineData GetSymbolBoundLineData(int index);
    }
}
