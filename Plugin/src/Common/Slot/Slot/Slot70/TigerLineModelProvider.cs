/*
 * Supplies the line model for this slot by overriding model creation to build a
 * NoWinLinesLineModel from the symbol bound sheet and colour map, with icon 3 in its excluded
 * list.
 */
using System.Collections.Generic;
using ReelsEngine.Lines;
using Evtero.Scene;
using Evtero.Content;
using Evtero.Graphics;
using ReelsEngine.BaseGame;
using ReelsEngine.BaseGame.ReelNetAPI;
using Plugin.Common.Slot.Renvatra;
using Plugin.Common.Slot.Common.LineModel;

namespace Plugin.Common.Slot.Slot.Slot70
{
    class TigerLineModelProvider : NWaysLineModelProvider
    {
        protected override ILineModel CreateModel(PolylineSheet lines, PolylineSheet symbolBounds, PolylineSheet colorMap)
        {
            return new NoWinLinesLineModel(
                symbolBounds,
                colorMap,
                LineWidth,
                new List<int>() { 3 });
        }
    }
}
