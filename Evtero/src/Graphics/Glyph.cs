namespace Evtero.Graphics
{
	/// <summary>
	/// One character of a glyph map: its part of the font texture, where that part is drawn
	/// relative to the pen, and how far the pen then moves.
	/// </summary>
	public class Glyph
	{
		public Rectangle Source { get; set; }

		public Vector2D Offset { get; set; }

		public int XAdvance { get; set; }
	}
}
