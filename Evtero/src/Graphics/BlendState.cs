namespace Evtero.Graphics
{
	/// <summary>
	/// How drawn colour is combined with what is already there, and which channels are written.
	/// </summary>
	public class BlendState
	{
		public BlendState(BlendFactor source, BlendFactor destination, bool writeColor)
		{
			Source = source;
			Destination = destination;
			WriteColor = writeColor;
		}

		public BlendFactor Source { get; private set; }

		public BlendFactor Destination { get; private set; }

		public bool WriteColor { get; private set; }
	}
}
