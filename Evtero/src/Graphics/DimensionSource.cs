namespace Evtero.Graphics
{
	/// <summary>
	/// Where a drawn object takes its size from.
	/// </summary>
	public enum DimensionSource
	{
		None,
		Bounds,
		Custom,
		Explicit,
		Frame,
		ImageSize,
		Local,
		Max,
		Model,
		Source,
		Texture,
		Video,
		VideoPlayer,
		Viewport,
		WidthHeight,
		Animation,
		Content
	}
}
