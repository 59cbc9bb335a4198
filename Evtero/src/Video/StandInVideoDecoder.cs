using System;

namespace Evtero.Video
{
	/// <summary>
	/// Plain stand-in for the video decoder: no decoder for the clip format exists here. It gives a
	/// blank clip of one 2x2 YUV frame, so players run and finish at once; DecodeFrame gives empty
	/// planes.
	/// </summary>
	public class StandInVideoDecoder : IVideoDecoder
	{
		private int _references;

		public StandInVideoDecoder()
		{
			Description = new VideoDescriptionYUV
			{
				FrameFormat = VideoFrameFormat.YUV422,
				FrameWidth = 2,
				FrameHeight = 2,
				TotalFrames = 1,
				FrameRate = 25f,
				FrameBufferSize = new Size(2, 2),
				UBufferSize = new Size(1, 1),
				VBufferSize = new Size(1, 1),
				UVTexCoordScale = new Vector2D(1f, 1f)
			};
		}

		public VideoDescription Description { get; private set; }

		public VideoFrameRaw DecodeFrame(int frame)
		{
			return new VideoFrameYUVRaw
			{
				FrameNumber = frame,
				FrameBuffer = IntPtr.Zero,
				UBuffer = IntPtr.Zero,
				VBuffer = IntPtr.Zero,
				ABuffer = IntPtr.Zero
			};
		}

		public void AddReference()
		{
			System.Threading.Interlocked.Increment(ref _references);
		}

		public void Release()
		{
			System.Threading.Interlocked.Decrement(ref _references);
		}

		public void Dispose()
		{
			_references = 0;
		}
	}
}
