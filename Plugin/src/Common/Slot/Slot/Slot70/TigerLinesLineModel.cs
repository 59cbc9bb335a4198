/*
 * Serves as a line model that only draws symbol bounds. Every win-line and reel-bound query
 * returns one shared empty, transparent line, and both of those counts are zero. Bound outlines
 * are built once in the constructor as closed white polylines, one per entry in the bound sheet,
 * and are looked up by position index. GetColorData hands out a single colour entry per icon from
 * the first colour sheet, or the empty data for excluded icons.
 */
using System.Linq;
using Evtero;
using Evtero.Graphics;
using ReelsEngine.Lines;
using System.Collections.Generic;

namespace Plugin.Common.Slot.Slot.Slot70
{
	/// <summary>
	/// Дополняет класс ILineModel для вин-линий, дополнительными методами для возврата координат линий вокруг символов.
	/// Рисует белые линии вокруг всех символов. Без линий для вин-комбинаций.
	/// </summary>
	public class TigerLinesLineModel : ILineModel
	{
		private readonly PolylineData _emptyPolylineData;
		private readonly ColoringLine _emptyLine;
		private readonly ColoringLine[] _drawableSymbolsBound;

		private readonly PolylineSheet _symbolsBoundData;
		private readonly PolylineData _colorData;
		private readonly List<int> _excludedIcons;

		public TigerLinesLineModel(PolylineSheet symbolsBoundData, PolylineSheet colorData, float lineWidth, List<int> excludedIcons)
		{
			_excludedIcons = excludedIcons;
			_symbolsBoundData = symbolsBoundData;
			// Only the first sheet of the colour map is kept; GetColorData indexes it by icon id.
			_colorData = colorData[0];
			_drawableSymbolsBound = MakeColoringLine(_symbolsBoundData, lineWidth, true);

			// A single point at the origin, shared by every empty query; the line built from it is
			// transparent and open.
			_emptyPolylineData = new PolylineData(new[] { new PolylineDataItem(Vector2D.Zero) });
			_emptyLine = new ColoringLine(Color.Transparent, new Polyline(_emptyPolylineData, lineWidth, false));
		}

		private ColoringLine[] MakeColoringLine(PolylineSheet linesData, float lineWidth, bool isClosedLine)
		{
			var lineColoring = new ColoringLine[linesData.Count];
			for (int i = 0; i < linesData.Count; i++)
			{
				lineColoring[i] = new ColoringLine(Color.White,
					new Polyline(linesData[i], lineWidth, isClosedLine));
			}

			return lineColoring;
		}

		#region ILineModel Members

		public ColoringLine GetLine(int index)
		{
			return _emptyLine;
		}

		public PolylineData GetLineData(int index)
		{
			return _emptyPolylineData;
		}

		public int LineCount
		{
			get { return 0; }
		}

		public ColoringLine GetSymbolBoundLine(int index)
		{
			// The index is a board position; one outside the bound sheet throws.
			return _drawableSymbolsBound[index];
		}

		public PolylineData GetSymbolBoundLineData(int index)
		{
			return _symbolsBoundData[index];
		}

		public int SymbolBoundLineCount
		{
			get { return _drawableSymbolsBound.Length; }
		}

		public ColoringLine GetReelBoundLine(int index, int icon)
		{
			return _emptyLine;
		}

		public PolylineData GetReelBoundLineData(int reelIndex, int icon)
		{
			return _emptyPolylineData;
		}

		public int ReelBoundLineCount
		{
			get { return 0; }
		}
		#endregion

		public PolylineData GetColorData(int index)
		{
			if (!_excludedIcons.Contains(index))
			{
				// Wraps the entry in fresh data on each call, so a caller reading item 0 gets this
				// icon's colour.
				return new PolylineData(new[] { _colorData[index] });
			}
			return _emptyPolylineData;
		}
	}
}
