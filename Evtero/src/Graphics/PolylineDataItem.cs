namespace Evtero.Graphics
{
	/// <summary>
	/// One point of a polyline and the colour of the line there.
	/// </summary>
	public struct PolylineDataItem
	{
		public Vector2D Point { get; set; }

		public Color Color { get; set; }

		public PolylineDataItem(Vector2D point)
			: this(point, Color.White)
		{
		}

		public PolylineDataItem(Vector2D point, Color color)
			: this()
		{
			Point = point;
			Color = color;
		}
	}
}
