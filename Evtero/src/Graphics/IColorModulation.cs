namespace Evtero.Graphics
{
	/// <summary>
	/// An effect combining the vertex colour with the texture by TextureFunction.
	/// </summary>
	public interface IColorModulation
	{
		TextureFunction TextureFunction { get; set; }
	}
}
