namespace Evtero.Graphics
{
	/// <summary>
	/// Effect resource entry asking for colour modulation by TextureFunction.
	/// </summary>
	public class VertexColorEffect
	{
		public TextureFunction TextureFunction { get; set; }
	}
}
