namespace Evtero.Graphics
{
	/// <summary>
	/// Which scale applies to a size taken from a DimensionSource.
	/// </summary>
	public enum DimensionSourceScale
	{
		ModelScale
	}
}
