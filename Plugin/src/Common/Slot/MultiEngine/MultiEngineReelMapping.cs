/*
 * Describes one engine's rectangular window within the full reel field and translates full-field
 * data into that window. The constructor builds a table from row-major field cell indexes to
 * row-major window indexes. ExtractSubViewReels copies the window's symbols, ExtractSubWinLines
 * filters and renumbers win lines through the table and WinLinesMapping, and IsActive hands the
 * window to the activity detector.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Evtero;
using ReelsEngine.BaseGame.ReelNetAPI;

namespace Plugin.Common.Slot.MultiEngine
{
	internal class MultiEngineReelMapping
	{
		public readonly Rectangle Bounds;
		public readonly WinLinesMapping WinLinesMapping;
		
		readonly int _rowLimit;
		readonly int _colLimit;
		readonly IActivityEngineDetector _activityEngineDetector;

		readonly ReadOnlyDictionary<int, int> _indexesMapping;

		public MultiEngineReelMapping(Rectangle engineBounds, Size fieldSize, WinLinesMapping winLinesMapping, IActivityEngineDetector activityEngineDetector = null)
		{
			Bounds = engineBounds;
			_activityEngineDetector = activityEngineDetector ?? new AlwaysActiveEngineDetector();
			this.WinLinesMapping = winLinesMapping;
			_rowLimit = Bounds.Y + Bounds.Height;
			_colLimit = Bounds.X + Bounds.Width;

			var dictionaryIndexesMapping = new Dictionary<int, int>();
			for (int j = Bounds.Y; j < _rowLimit; j++)
			{
				for (int i = Bounds.X; i < _colLimit; i++)
				{
					// For field width 5 and bounds X 2, Y 1, width 3, the cell at row 2, column 4
					// is field index 14 and maps to 3 * 1 + 2 = 5.
					int index = fieldSize.Width * j + i;
					dictionaryIndexesMapping.Add(index, Bounds.Width * (j - Bounds.Y) + (i - Bounds.X));
				}
			}

			_indexesMapping = new ReadOnlyDictionary<int, int>(dictionaryIndexesMapping);
		}

		public List<List<int>> ExtractSubViewReels(List<List<int>> viewReels)
		{
			var subViewReels = new List<List<int>>(Bounds.Width);

			for (int i = Bounds.X; i < _colLimit; i++)
			{
				var subReel = new List<int>(Bounds.Height);

				for (int j = Bounds.Y; j < _rowLimit; j++)
				{
					// viewReels is indexed column first, then row; the result keeps that layout
					// with Width columns of Height symbols.
					subReel.Add(viewReels[i][j]);
				}

				subViewReels.Add(subReel);
			}

			return subViewReels;
		}

		public List<Line> ExtractSubWinLines(IEnumerable<Line> winLines)
		{
			var lines = new List<Line>();

			foreach (var winline in winLines)
			{
				var newLine = new Line()
				{
					WinAmount = winline.WinAmount,
					IconsIndexes = new List<int>(),
				};

				if (winline.LineIndex == 0)
				{
					newLine.LineIndex = 0;

					for (int i = 0; i < winline.IconsIndexes.Count; i++)
					{
						int index = winline.IconsIndexes[i];
						if (_indexesMapping.ContainsKey(index))
						{
							newLine.IconsIndexes.Add(_indexesMapping[index]);
						}
					}

					if (newLine.IconsIndexes.Count > 0)
					{
						lines.Add(newLine);	
					}
				}
				else if (winline.LineIndex >= WinLinesMapping.SequentialStartingIndex
					&& winline.LineIndex <= WinLinesMapping.LastInclusiveIndex)
				{
					newLine.LineIndex = winline.LineIndex - WinLinesMapping.SequentialStartingIndex + 1;

					for (int i = 0; i < winline.IconsIndexes.Count; i++)
					{
						int index = winline.IconsIndexes[i];
						if (_indexesMapping.ContainsKey(index))
						{
							// As with line 0, the field index is rewritten to the local index.
							newLine.IconsIndexes.Add(_indexesMapping[index]);
						}
					}

					if (newLine.IconsIndexes.Count > 0)
					{
						lines.Add(newLine);
					}
				}
			}

			return lines;
		}

		public bool IsMappedToThis(Line winLine)
		{
			// An empty IconsIndexes list counts as mapped.
			return winLine.IconsIndexes.All(i => _indexesMapping.Keys.Contains(i));
		}

		public bool IsActive(List<List<int>> viewReels)
		{
			return _activityEngineDetector.IsActive(ExtractSubViewReels(viewReels));
		}
	}
}
