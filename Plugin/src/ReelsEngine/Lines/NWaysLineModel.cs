/*
 * Line model for ways games with no pay lines: it builds one white closed outline per entry of the
 * symbol-bound sheet and hands out colour sheet entries by index. Pay-line and reel-bound queries
 * all return one transparent single-point line instead.
 */
using Evtero.Graphics;

namespace ReelsEngine.Lines {
    public class NWaysLineModel : ILineModel
    {
        // Данные
        protected PolylineSheet _symbolsBoundData;
        private PolylineSheet _colorData;
        
        // Обрабатанные данные
        protected ColoringLine[] _drawableSymbolsBound;
        
        // Запасные данные
        private readonly PolylineData DefaultPolylineData;
        private readonly ColoringLine DefaultLine;

        public NWaysLineModel(PolylineSheet symbolsBoundData, PolylineSheet colorData, float lineWidth)
        {
            _symbolsBoundData = symbolsBoundData;
            _colorData = colorData;
            
            // Symbol outlines are built once here; GetSymbolBoundLine returns these shared
            // objects, indexed by position number.
            _drawableSymbolsBound = MakeColoringLine(_symbolsBoundData, lineWidth, true);
            
            // A single point at the origin, drawn open and transparent, and returned for every
            // pay-line and reel-bound query.
            DefaultPolylineData = new PolylineData(new[] { new PolylineDataItem(Evtero.Vector2D.Zero) });
            DefaultLine = new ColoringLine(Evtero.Color.Transparent, new Polyline(DefaultPolylineData, lineWidth, false));
        }

        private ColoringLine[] MakeColoringLine(PolylineSheet linesData, float lineWidth, bool isClosedLine)
        {
            var lines = new ColoringLine[linesData.Count];
            for (int index = 0; index < linesData.Count; index++) {
                // Callers such as NWaysActionPlanBuilder wrap the Polyline in a new ColoringLine
                // with their own colour, so the white here only shows where the line is drawn as
                // it is.
                lines[index] = new ColoringLine(Evtero.Color.White, new Polyline(linesData[index], lineWidth, isClosedLine));
            }

            return lines;
		}

        public ColoringLine GetLine(int index)
        {
            // The same default for any index, in line with LineCount of 1.
            return DefaultLine;
        }

        public PolylineData GetLineData(int index)
        {
            return DefaultPolylineData;
        }

        public ColoringLine GetSymbolBoundLine(int index)
        {
            return _drawableSymbolsBound[index];
        }

        public PolylineData GetSymbolBoundLineData(int index)
        {
            return _symbolsBoundData[index];
        }

        public virtual ColoringLine GetReelBoundLine(int index, int icon)
        {
            return DefaultLine;
        }

        public virtual PolylineData GetReelBoundLineData(int index, int icon = -1)
        {
            return DefaultPolylineData;
        }

        /// <summary>
        /// NWaysActionPlanBuilder passes the icon id minus 1 and reads the colour of the entry's
        /// first item.
        /// </summary>
        public PolylineData GetColorData(int index)
        {
            return _colorData[index];
        }

        public int LineCount
        {
            get
            {
                // Always 1: the model exposes a single default line.
                return 1;
            }
        }

        public int SymbolBoundLineCount
        {
            get
            {
                return _drawableSymbolsBound.Length;
            }
        }

        public int ReelBoundLineCount
        {
            get
            {
                return 0;
            }
        }
    }
}
