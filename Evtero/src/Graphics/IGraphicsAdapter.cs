namespace Evtero.Graphics
{
	/// <summary>
	/// The display the game draws to.
	/// </summary>
	public interface IGraphicsAdapter
	{
		DisplayMode CurrentDisplayMode { get; }
	}
}
