/*
 * A grid coordinate with a tangent, plus a map from tangent to a complementary point that is
 * created on first add. The copy constructor and copy share that map object, so a complementary
 * added through one copy is seen by the others.
 */
using System.Collections.Generic;

namespace Plugin.VideoSlot {
	internal class GridPoint {
		public int x;
		public int y;
		public int tangent;
		private Dictionary<int, GridPoint> complementaries;

		public GridPoint(int x , int y, int tangent) {
			this.x = x;
			this.y = y;
			this.tangent = tangent;
		}

		public GridPoint(GridPoint another) : this(another.x, another.y, another.tangent) {
			this.complementaries = another.complementaries;
		}

		public void copy(GridPoint another) {
			this.x = another.x;
			this.y = another.y;
			this.tangent = another.tangent;
			this.complementaries = another.complementaries;
		}

		/// <summary>
		/// Returns null both when no map exists yet and when the tangent has no entry.
		/// </summary>
		public GridPoint getComplementary(int tang) {
			if (this.complementaries == null)
				return null;
			GridPoint result;
			this.complementaries.TryGetValue(tang, out result);
			return result;
		}

		/// <summary>
		/// An existing entry for the tangent is replaced rather than duplicated.
		/// </summary>
		public void addComplementary(int tang, GridPoint point) {
			if (this.complementaries == null)
				this.complementaries = new Dictionary<int, GridPoint>(1);
			if (this.complementaries.ContainsKey(tang))
				this.complementaries.Remove(tang);
			this.complementaries.Add(tang, point);
		}

		public override string ToString() {
			return "GridPoint[x=" + x + ", y=" + y + ", tan=" + tangent + "]";
		}
	}
}
