namespace Evtero.Graphics
{
	/// <summary>
	/// Plain stand-in for the display adapter: there is no display here, so it holds the display
	/// mode it is given.
	/// </summary>
	public class GraphicsAdapter : IGraphicsAdapter
	{
		public GraphicsAdapter(DisplayMode currentDisplayMode)
		{
			CurrentDisplayMode = currentDisplayMode;
		}

		public DisplayMode CurrentDisplayMode { get; private set; }
	}
}
