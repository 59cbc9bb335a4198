/*
 * Builds one drawable ColoringLine for each polyline of three sheets, once, in the constructor. It
 * keeps each sheet beside its drawables, so callers can ask for the drawn line or the raw polyline
 * by the same index. Win lines are built as open polylines and both sets of bounds as closed ones.
 * The reel bound getters are virtual and take an icon, so a subclass can pick a different bound
 * for each icon.
 */
using Evtero;
using Evtero.Graphics;

namespace ReelsEngine.Lines
{
    /// <summary>
    /// The win lines, symbol bounds and reel bounds of a slot, read from polyline sheets. Lines are
    /// open polylines, bounds closed ones; all are drawn white until a win colours a copy.
    /// </summary>
    public class DefaultLineModel : ILineModel
    {
        protected readonly PolylineSheet _linesData;
        protected readonly PolylineSheet _symbolsBoundData;
        protected readonly PolylineSheet _reelsBoundData;

        protected readonly ColoringLine[] _drawableLines;
        protected readonly ColoringLine[] _drawableSymbolsBound;
        protected readonly ColoringLine[] _drawableReelsBound;

        public DefaultLineModel(PolylineSheet linesData, PolylineSheet symbolsBoundData, PolylineSheet reelsBoundData, float lineWidth)
        {
            _linesData = linesData;
            _symbolsBoundData = symbolsBoundData;
            _reelsBoundData = reelsBoundData;

            _drawableLines = MakeColoringLine(linesData, lineWidth, false);
            _drawableSymbolsBound = MakeColoringLine(symbolsBoundData, lineWidth, true);
            _drawableReelsBound = MakeColoringLine(reelsBoundData, lineWidth, true);
        }

        private static ColoringLine[] MakeColoringLine(PolylineSheet linesData, float lineWidth, bool isClosedLine)
        {
            // A missing sheet gives an empty array, so the matching count is 0 rather than a null
            // reference.
            if (linesData == null)
            {
                return new ColoringLine[0];
            }
            var lines = new ColoringLine[linesData.Count];
            for (int index = 0; index < linesData.Count; index++)
            {
                // Array index equals sheet index, which the Get...Data methods rely on to pair a
                // drawn line with its raw polyline. Each line has its own ColoringLine, so
                // recolouring one does not affect the others.
                lines[index] = new ColoringLine(Color.White, new Polyline(linesData[index], lineWidth, isClosedLine));
            }
            return lines;
        }

        public int LineCount
        {
            // Equals the line sheet's count, or 0 when no line sheet was given.
            get { return _drawableLines.Length; }
        }

        public ColoringLine GetLine(int index)
        {
            return _drawableLines[index];
        }

        public PolylineData GetLineData(int index)
        {
            return _linesData[index];
        }

        public ColoringLine GetSymbolBoundLine(int index)
        {
            return _drawableSymbolsBound[index];
        }

        public PolylineData GetSymbolBoundLineData(int index)
        {
            return _symbolsBoundData[index];
        }

        /// <summary>
        /// The bound of the whole reel; the icon does not change it here.
        /// </summary>
        public virtual ColoringLine GetReelBoundLine(int reelIndex, int icon)
        {
            return _drawableReelsBound[reelIndex];
        }

        public virtual PolylineData GetReelBoundLineData(int reelIndex, int icon)
        {
            return _reelsBoundData[reelIndex];
        }
    }
}
