namespace Evtero.Graphics
{
	/// <summary>
	/// How an image is decoded: with Scale, resampled to OutWidth x OutHeight.
	/// </summary>
	public class ImageOption
	{
		public bool Scale { get; set; }

		public int OutWidth { get; set; }

		public int OutHeight { get; set; }
	}
}
