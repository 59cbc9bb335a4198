/*
 * A screen position with horizontal and vertical radii and an outgoing tangent; Cell adds vertical
 * boundary checks. radiusY is readonly and is set only by the constructors that take radii, so the
 * two-argument constructor leaves both radii and the tangent at 0.
 */
namespace Plugin.VideoSlot {
	internal class ScreenPoint {
		public int radiusX;
		public readonly int radiusY;
		public int x;
		public int y;
		public int tangentOut;

		protected internal ScreenPoint(int x, int y) {
			this.x = x;
			this.y = y;
		}

		public ScreenPoint(int x, int y, int radiusX, int radiusY) : this(x, y) {
			this.radiusX = radiusX;
			this.radiusY = radiusY;
		}

		protected internal ScreenPoint(int x, int y, int radiusX, int radiusY, int tangentOut) : this(x, y, radiusX, radiusY) {
			this.tangentOut = tangentOut;
		}

		public override string ToString() {
			return "ScreenPoint[x=" + x + ", y=" + y + " | radX=" + radiusX + ", radY=" + radiusY + ", tanOut=" + tangentOut + "]";
		}
	}

	internal class Cell : ScreenPoint {
		public Cell(int x, int y, int radiusX, int radiusY) : base(x, y, radiusX, radiusY) {
		}

		public int getTopBoundary() {
			return y - radiusY;
		}

		public int getBottomBoundary() {
			return y + radiusY;
		}

		/// <summary>
		/// Inclusive at both ends: y = 100 with radiusY = 20 accepts points from 80 through 120.
		/// </summary>
		public bool isWithinY(ScreenPoint point) {
			return point.y >= getTopBoundary() && point.y <= getBottomBoundary();
		}

		public override string ToString() {
			return "Cell[x=" + x + ", y=" + y + " | radX=" + radiusX + ", radY=" + radiusY + "]";
		}
	}
}
