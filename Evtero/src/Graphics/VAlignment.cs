namespace Evtero.Graphics
{
	/// <summary>
	/// Vertical alignment; Middle is the same place as Center, Baseline aligns text on its base line.
	/// </summary>
	public enum VAlignment
	{
		Top,
		Center,
		Bottom,
		Middle,
		Baseline
	}
}
