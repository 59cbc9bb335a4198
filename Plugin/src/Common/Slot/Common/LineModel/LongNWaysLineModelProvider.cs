/*
 * Keeps the NWays loading path but builds a LongNWaysLineModel from the frame-line sheet, colour
 * map and line width.
 */
using Evtero;
using Evtero.Graphics;
using ReelsEngine.Lines;

namespace Plugin.Common.Slot.Common.LineModel
{
    internal class LongNWaysLineModelProvider : NWaysLineModelProvider
    {
        protected override ILineModel CreateModel(PolylineSheet lines, PolylineSheet symbolBounds, PolylineSheet colorMap)
        {
            return new LongNWaysLineModel(symbolBounds, colorMap, LineWidth);
        }
    }
}
