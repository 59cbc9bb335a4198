/*
 * Presents a flat list as a table by wrapping it into rows with a fixed number of columns. The
 * constructor splits the items into row groups once, and Data reads a cell from those groups,
 * giving null for the empty cells of a short last row.
 */
namespace BrivaRix.Common.Screens.Popups {
	using System.Linq;
	using System.Collections.Generic;
	using Evtero.MVC;

	public class WrapSimpleListModel<T> : AbstractTableModel {
		private readonly int _columns;
		private List<IEnumerable<T>> _dataList;
		private readonly int _rowsCount;

		public WrapSimpleListModel(IList<T> dataList, int columns) {
			_columns = columns;
			// Example: 5 items in 2 columns gives ceiling(2.5) = 3 rows, and the last row holds
			// one item.
			_rowsCount = (int) System.Math.Ceiling((double)dataList.Count / columns);
			// ToList builds every row group at once, so the rows are fixed at construction.
			_dataList = SplitEnumerable(dataList, columns).ToList();
		}

		/// <summary>
		/// Two columns, as the friends picker lays its items out.
		/// </summary>
		public WrapSimpleListModel(IList<T> dataList) : this(dataList, 2) {
		}

		public override int RowsCount { get { return _rowsCount; } }
		public override int ColumnsCount { get { return _columns; } }

		public override object Data(Index index) {
			var list = _dataList[index.Row].ToList();
			// In the example, row 2 holds one item, so column 1 returns null.
			return list.Count > index.Column ? list[index.Column] : null;
		}

		public void Invalidate(Index index) {
			OnDataChanged(index, index, 0);
		}

		public static IEnumerable<IEnumerable<T0>> SplitEnumerable<T0>(IEnumerable<T0> enumerable, int groupSize) {
			var list = new List<T0>(groupSize);
			foreach (var e in enumerable) {
				list.Add(e);
				// A full group is yielded and a new list is started, so yielded groups are never
				// refilled.
				if (list.Count == groupSize) {
					yield return list;
					list = new List<T0>(groupSize);
				}
			}

			// The remainder becomes a shorter last group, and empty input yields no groups.
			if (list.Count > 0) {
				yield return list;
			}
		}
	}
}
