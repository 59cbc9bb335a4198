namespace Evtero.Graphics
{
	/// <summary>
	/// An effect drawing a YUV video frame: the Y plane is the drawn texture, U, V and A are bound
	/// beside it.
	/// </summary>
	public interface IYUVConversion
	{
		Texture2D U { get; set; }

		Texture2D V { get; set; }

		Texture2D A { get; set; }

		Vector2D UVTexCoordScale { get; set; }
	}
}
