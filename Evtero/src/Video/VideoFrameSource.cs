/*
 * Turns decoded frames into GPU textures on demand for one decoder. GetFrame decodes a frame only
 * when it differs from the cached raw frame, and uploads it only when it differs from the cached
 * converted frame. Uploads go into a BufferedTexturesManager created lazily from the decoder's YUV
 * description. A lost device drops the textures but keeps the raw frame, and a ready device
 * re-runs GetFrame for it, so the textures return without decoding again.
 */
using Evtero.Graphics;
using System;

namespace Evtero.Video
{
	public class VideoFrameSource : IDisposable
	{
		/// <summary>
		/// Passed as the buffer level to each BufferedTexturesManager created afterwards; changing
		/// it does not affect a manager already built.
		/// </summary>
		public static int DefaultVideoBufferLevel = 3;

		private readonly IGraphicsDevice _device;

		private IVideoDecoder _decoder;

		private VideoFrameRaw _lastRawFrame;

		private VideoFrame _lastVideoFrame;

		private BufferedTexturesManager _textureManager;

		public IVideoDecoder Decoder
		{
			get
			{
				return _decoder;
			}
			set
			{
				// Textures are sized from the old decoder's description, so they are freed here
				// and rebuilt lazily for the new one.
				FreeTexture();
				_lastRawFrame = null;
				if (_decoder != null)
				{
					_decoder.Release();
				}
				_decoder = value;
				if (_decoder != null)
				{
					_decoder.AddReference();
				}
			}
		}

		public VideoFrameSource(IGraphicsDevice device, IVideoDecoder decoder)
			: this(device)
		{
			Decoder = decoder;
		}

		public VideoFrameSource(IGraphicsDevice device)
		{
			_device = device;
			_device.DeviceReady += OnDeviceReady;
			_device.DeviceLost += OnDeviceLost;
		}

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		public VideoFrame GetFrame(int frame)
		{
			VideoFrame result = null;
			if (_device.Status == GraphicsDeviceStatus.Normal && _decoder != null)
			{
				InitializeTexture();
				// An out-of-range frame gives null but still leaves the texture manager created.
				if (frame >= 0 && frame < _decoder.Description.TotalFrames)
				{
					VideoFrameRaw value = null;
					if (_lastRawFrame == null || _lastRawFrame.FrameNumber != frame)
					{
						_lastRawFrame = _decoder.DecodeFrame(frame);
					}
					value = _lastRawFrame;
					// Because conversion happens only on a new frame number, repeated calls for,
					// say, frame 5 decode and upload it once; after FreeTexture clears the
					// converted frame, the next call re-uploads the cached raw frame.
					if (value != null && (_lastVideoFrame == null || _lastVideoFrame.FrameNumber != value.FrameNumber))
					{
						_lastVideoFrame = Convert2VideoFrame(_lastRawFrame);
					}
					result = _lastVideoFrame;
				}
			}
			return result;
		}

		/// <summary>
		/// With disposing false nothing is released; event handlers and the decoder reference are
		/// dropped only from Dispose.
		/// </summary>
		private void Dispose(bool disposing)
		{
			if (disposing)
			{
				_lastRawFrame = null;
				FreeTexture();
				_device.DeviceReady -= OnDeviceReady;
				_device.DeviceLost -= OnDeviceLost;
				if (_decoder != null)
				{
					_decoder.Release();
				}
				_decoder = null;
			}
		}

		~VideoFrameSource()
		{
			Dispose(false);
		}

		private void OnDeviceReady()
		{
			if (_lastRawFrame != null)
			{
				GetFrame(_lastRawFrame.FrameNumber);
			}
		}

		private void OnDeviceLost()
		{
			FreeTexture();
		}

		private void FreeTexture()
		{
			_lastVideoFrame = null;
			if (_textureManager != null)
			{
				_textureManager.Dispose();
				_textureManager = null;
			}
		}

		private void InitializeTexture()
		{
			if (_textureManager == null)
			{
				VideoDescriptionYUV videoDescriptionYUV = _decoder.Description as VideoDescriptionYUV;
				if (videoDescriptionYUV != null)
				{
					// Alpha adds a fourth plane, which Convert2YUVFrame detects from the length of
					// the texture array.
					if (videoDescriptionYUV.Alpha)
					{
						_textureManager = new BufferedTexturesManager(_device, DefaultVideoBufferLevel, SurfaceFormat.Luminance, videoDescriptionYUV.PremultAlpha, videoDescriptionYUV.FrameBufferSize, videoDescriptionYUV.UBufferSize, videoDescriptionYUV.VBufferSize, videoDescriptionYUV.ABufferSize);
					}
					else
					{
						_textureManager = new BufferedTexturesManager(_device, DefaultVideoBufferLevel, SurfaceFormat.Luminance, videoDescriptionYUV.PremultAlpha, videoDescriptionYUV.FrameBufferSize, videoDescriptionYUV.UBufferSize, videoDescriptionYUV.VBufferSize);
					}
				}
			}
		}

		private VideoFrame Convert2VideoFrame(VideoFrameRaw rawFrame)
		{
			VideoFrame result = null;
			if (rawFrame is VideoFrameYUVRaw)
			{
				result = Convert2YUVFrame(rawFrame as VideoFrameYUVRaw);
			}
			else
			{
				throw new NotSupportedException();
			}
			return result;
		}

		private VideoFrameYUV Convert2YUVFrame(VideoFrameYUVRaw rawYuvFrame)
		{
			VideoFrameYUV videoFrameYUV = new VideoFrameYUV();
			videoFrameYUV.FrameNumber = rawYuvFrame.FrameNumber;
			_textureManager.SetTextureData(rawYuvFrame.FrameBuffer, rawYuvFrame.UBuffer, rawYuvFrame.VBuffer, rawYuvFrame.ABuffer);
			Texture2D[] textures = _textureManager.GetTextures();
			videoFrameYUV.FrameTexture = textures[0];
			videoFrameYUV.UTexture = textures[1];
			videoFrameYUV.VTexture = textures[2];
			if (textures.Length == 4)
			{
				videoFrameYUV.ATexture = textures[3];
			}
			VideoDescriptionYUV videoDescriptionYUV = _decoder.Description as VideoDescriptionYUV;
			videoFrameYUV.UVCoordinateScale = videoDescriptionYUV.UVTexCoordScale;
			return videoFrameYUV;
		}
	}
}
