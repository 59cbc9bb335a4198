namespace Evtero.Graphics
{
	/// <summary>
	/// An effect whose drawing is cut by a mask texture.
	/// </summary>
	public interface IMask
	{
	}
}
