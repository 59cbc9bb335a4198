/*
 * Builds LongIconsLineModel instead of the default model, passing the same sheets and width plus
 * the list of expanded wild values given to the constructor.
 */
using System.Collections.Generic;
using Evtero;
using Evtero.Graphics;
using ReelsEngine.Lines;

namespace Plugin.Common.Slot.Common.LineModel
{
    internal class LongIconsLineModelProvider : DefaultLineModelProvider
    {
        private readonly List<int> _expandedWilds;

        public LongIconsLineModelProvider(List<int> expandedWilds)
        {
            _expandedWilds = expandedWilds;
        }

        protected override ILineModel CreateModel(PolylineSheet lines, PolylineSheet symbolBounds, PolylineSheet reelBounds)
        {
            return new LongIconsLineModel(lines, symbolBounds, reelBounds, LineWidth, _expandedWilds);
        }
    }
}
