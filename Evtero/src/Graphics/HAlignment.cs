namespace Evtero.Graphics
{
	/// <summary>
	/// Horizontal alignment; Middle is the same place as Center.
	/// </summary>
	public enum HAlignment
	{
		Left,
		Center,
		Right,
		Middle,
		Justify
	}
}
