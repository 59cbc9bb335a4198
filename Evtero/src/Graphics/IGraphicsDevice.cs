using System;

namespace Evtero.Graphics
{
	/// <summary>
	/// The GPU as the engine sees it: its state, its texture units and program, and the events of
	/// losing and regaining it.
	/// </summary>
	public interface IGraphicsDevice
	{
		event Action DeviceReady;

		event Action DeviceLost;

		event Action GraphicsContextualReady;

		event Action GraphicsContextualLost;

		GraphicsDeviceStatus Status { get; }

		Rectangle CoordinateSystem { get; set; }

		IGraphicsAdapter GraphicsAdapter { get; }

		Texture2D[] Textures { get; }

		object Program { get; set; }
	}
}
