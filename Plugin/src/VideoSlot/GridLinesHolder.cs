/*
 * Tracks which horizontal spans of a grid are already taken, keyed by row y, and answers whether a
 * single point or a span on a row is still free. add files an x-range under the start point's row,
 * and the two isFree overloads scan only that row's list. Segment keeps inclusive bounds.
 */
using System.Text;
using System;
using System.Collections.Generic;

namespace Plugin.VideoSlot {
	internal class GridLinesHolder {
		/// <summary>
		/// Maps row y to the segments occupying it; a row gets its list on its first add.
		/// </summary>
		private readonly Dictionary<int, List<Segment>> linesByY = new Dictionary<int, List<Segment>>(16);

		public bool isFree(GridPoint gridPoint) {
			List<Segment> yLines;
			if (this.linesByY.TryGetValue(gridPoint.y, out yLines)) {
				foreach (Segment ls in yLines)
					if (ls.contains(gridPoint.x))
						return false;
			}
			return true;
		}

		/// <summary>
		/// Only the start point's y picks the row; the end point supplies just its x, so both
		/// points are expected to lie on one row.
		/// </summary>
		public void add(GridPoint gridPointStart, GridPoint gridPointEnd) {
			List<Segment> yLines;
			if (this.linesByY.TryGetValue(gridPointStart.y, out yLines))
				yLines.Add(new Segment(gridPointStart.x, gridPointEnd.x));
			else {
				yLines = new List<Segment>();
				this.linesByY.Add(gridPointStart.y, yLines);
				yLines.Add(new Segment(gridPointStart.x, gridPointEnd.x));
			}
		}

		/// <summary>
		/// The overlap test is strict: existing [2,5] against query [5,8] gives max 5 and min 5, so
		/// spans touching at one end count as free, while isFree at the single point x=5 reports
		/// taken.
		/// </summary>
		public bool isFree(GridPoint gridPointStart, GridPoint gridPointEnd) {
			List<Segment> yLines;
			if (this.linesByY.TryGetValue(gridPointStart.y, out yLines)) {
				foreach (Segment ls in yLines) {
					int start = Math.Max(gridPointStart.x, ls.start),
					    end = Math.Min(gridPointEnd.x, ls.end);
					if (start < end)
						return false;
				}
			}
			return true;
		}

		public override string ToString() {
			StringBuilder sb = new StringBuilder();
			sb.Append("GridLinesHolder[");
			foreach (KeyValuePair<int, List<Segment>> y2LinesPair in this.linesByY)
				sb.Append("\n   y=" + y2LinesPair.Key + ": " + Utils.ToString<Segment>(y2LinesPair.Value));
			sb.Append("]");
			return sb.ToString();
		}
	}

	internal class Segment {
		public readonly int start;
		public readonly int end;

		public Segment(int start, int end) {
			this.start = start;
			this.end = end;
		}

		public bool contains(int coord) {
			return coord >= start && coord <= end;
		}

		public override string ToString() {
			return "Segm[start=" + start + ", end=" + end + "]";
		}
	}
}
