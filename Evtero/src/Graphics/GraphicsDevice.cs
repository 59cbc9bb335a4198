using System;

namespace Evtero.Graphics
{
	/// <summary>
	/// Plain stand-in for the GPU: there is none here, so it draws nothing. It keeps what callers
	/// read (status, coordinate system, the bound textures and program) and raises its events when
	/// told the context was lost or is ready again.
	/// </summary>
	public class GraphicsDevice : IGraphicsDevice
	{
		private readonly Texture2D[] _textures = new Texture2D[8];

		public event Action DeviceReady;

		public event Action DeviceLost;

		public event Action GraphicsContextualReady;

		public event Action GraphicsContextualLost;

		public GraphicsDevice(Rectangle coordinateSystem)
		{
			CoordinateSystem = coordinateSystem;
			// The device is made at the display's size, so that size is the display mode.
			GraphicsAdapter = new GraphicsAdapter(new DisplayMode { Width = coordinateSystem.Width, Height = coordinateSystem.Height });
			Status = GraphicsDeviceStatus.Normal;
		}

		public GraphicsDeviceStatus Status { get; private set; }

		public Rectangle CoordinateSystem { get; set; }

		public IGraphicsAdapter GraphicsAdapter { get; private set; }

		public Texture2D[] Textures
		{
			get { return _textures; }
		}

		public object Program { get; set; }

		public void LoseContext()
		{
			Status = GraphicsDeviceStatus.Lost;
			Raise(GraphicsContextualLost);
			Raise(DeviceLost);
		}

		public void RestoreContext()
		{
			Status = GraphicsDeviceStatus.Normal;
			Raise(DeviceReady);
			Raise(GraphicsContextualReady);
		}

		private static void Raise(Action handler)
		{
			if (handler != null)
			{
				handler();
			}
		}
	}
}
