namespace Evtero.Graphics
{
	/// <summary>
	/// The default sprite program; TexFixVector scales the U and V plane coordinates of YUV video.
	/// </summary>
	public interface IDefaultProgram
	{
		Vector2D TexFixVector { get; set; }
	}
}
