/*
 * Line model that has no pay lines and no reel bounds, only symbol bounds and per-icon color data.
 * Line and reel bound getters ignore their indices and return one shared transparent single-point
 * line. Symbol bounds are built once in the constructor as closed white lines. Color data takes
 * one point from the first color polyline per icon, or the empty data for excluded icons.
 */
namespace Plugin.Common.Slot.Renvatra
{
    using Evtero;
    using Evtero.Graphics;
    using ReelsEngine.Lines;
    using System.Collections.Generic;

    public class NoWinLinesLineModel : ILineModel
    {
        /// <summary>
        /// Shared by every empty getter, so callers get the same object each time.
        /// </summary>
        private readonly PolylineData EmptyPolylineData;
        private readonly ColoringLine EmptyLine;
        private ColoringLine[] _drawableSymbolsBound;
        private PolylineSheet _symbolsBoundData;
        private PolylineData _colorData;
        private List<int> _excludedIcons;

        public NoWinLinesLineModel(
           PolylineSheet symbolsBoundData,
           PolylineSheet colorData,
           float lineWidth,
           List<int> excludedIcons
        )
        {
            _excludedIcons = excludedIcons;
            _symbolsBoundData = symbolsBoundData;
            // Only the first polyline of the color sheet is kept.
            _colorData = colorData[0];
            _drawableSymbolsBound = MakeColoringLine(_symbolsBoundData, lineWidth, true);
            // A single point at the origin is the empty line, drawn in transparent color.
            EmptyPolylineData = new PolylineData(new[] { new PolylineDataItem(Vector2D.Zero) });
            EmptyLine = new ColoringLine(Color.Transparent, new Polyline(EmptyPolylineData, lineWidth));
        }

        private ColoringLine[] MakeColoringLine(PolylineSheet linesData, float lineWidth, bool isClosedLine)
        {
            // One colored line per sheet entry, so symbol bound indices match the sheet's.
            var res = new ColoringLine[linesData.Count];
            for (int i = 0; i < linesData.Count; i++)
            {
                res[i] = new ColoringLine(
                    Color.White,
                    new Polyline(linesData[i], lineWidth, isClosedLine)
                );
            }
            return res;
        }

        public ColoringLine GetLine(int index)
        {
            return EmptyLine;
        }

        public PolylineData GetLineData(int index)
        {
            return EmptyPolylineData;
        }

        public int LineCount
        {
            get
            {
                // Zero lines, so callers iterating by count never ask for a pay line.
                return 0;
            }
        }

        public ColoringLine GetSymbolBoundLine(int index)
        {
            return _drawableSymbolsBound[index];
        }

        public PolylineData GetSymbolBoundLineData(int index)
        {
            return _symbolsBoundData[index];
        }

        public int SymbolBoundLineCount
        {
            get
            {
                return _drawableSymbolsBound.Length;
            }
        }

        public ColoringLine GetReelBoundLine(int index, int icon)
        {
            return EmptyLine;
        }

        public PolylineData GetReelBoundLineData(int reelIndex, int icon)
        {
            return EmptyPolylineData;
        }

        public int ReelBoundLineCount
        {
            get
            {
                return 0;
            }
        }

        public PolylineData GetColorData(int index)
        {
            // The excluded list must not be null. For icon 3, not excluded, the result holds only
            // point 3 of the color polyline.
            return _excludedIcons.Contains(index)
                ? EmptyPolylineData
                : new PolylineData(new[] { _colorData[index] });
        }
    }
}
