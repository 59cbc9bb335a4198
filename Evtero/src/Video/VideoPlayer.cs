/*
 * Plays a decoder's frames in step with a frame pulse. Start subscribes OnUpdate to the pulse;
 * OnUpdate adds up elapsed time and turns it into a frame number; ChangeFrame fetches that frame
 * from a VideoFrameSource and raises FrameChanged. Stop and Finish both unsubscribe and differ
 * only in raising Stopped or Done. A lost graphics context clears the current frame, and when the
 * context returns the frame at the stored number is fetched again.
 */
using Evtero.Graphics;
using Evtero.AudioPlayers;
using System;

namespace Evtero.Video
{
	public class VideoPlayer : IDisposable
	{
		private readonly VideoFrameSource _videoFrameSource;

		private readonly IThreadEnvironment _threadEnv;

		private readonly IGraphicsDevice _device;

		private readonly IFramePulse _pulse;

		private double _inverseTotalFrames;

		private double _totalTime;

		/// <summary>
		/// Holds FrameRate / 1000; accumulated time multiplied by it gives a frame index, so
		/// FrameRate 30 gives 0.03, and 2100 accumulated units map to frame 63.
		/// </summary>
		private double _msFrameRate;

		private int _totalFrames;

		private int _currentFrameNumber;

		private VideoFrame _currentFrame;

		private WeakEventHandler<IFramePulse, VideoPlayer, float> _eventHandler;

		private PlayerState _ps;

		public PlayerState PlayerState
		{
			get
			{
				return _ps;
			}
		}

		public IVideoDecoder VideoDecoder
		{
			get
			{
				return _videoFrameSource.Decoder;
			}
			set
			{
				// Playback stops before the decoder changes, and -1 marks that no frame is shown,
				// so the context-ready handler fetches nothing until a frame is presented.
				Stop();
				_currentFrameNumber = -1;
				_currentFrame = null;
				_videoFrameSource.Decoder = value;
				if (value != null)
				{
					_totalFrames = (int)value.Description.TotalFrames;
					_inverseTotalFrames = 1.0 / _totalFrames;
					_msFrameRate = value.Description.FrameRate / 1000f;
				}
				if (this.DecoderChanged != null)
				{
					this.DecoderChanged(value);
				}
			}
		}

		public void PresentFrame(int frameNumber = 0)
		{
			// Start goes through this path, so its first frame is delivered via ContextMarshaller
			// with the game thread environment, while pulse updates call ChangeFrame directly.
			ContextMarshaller.Marshal(_threadEnv, delegate
			{
				ChangeFrame(frameNumber);
			});
		}

		public bool Pause { get; set; }

		public void Stop()
		{
			if (_ps != PlayerState.Stopped)
			{
				_pulse.FramePulsate -= _eventHandler;
				_ps = PlayerState.Stopped;
				if (this.Stopped != null)
				{
					this.Stopped();
				}
			}
		}

		public void Finish()
		{
			if (_ps != PlayerState.Stopped)
			{
				_pulse.FramePulsate -= _eventHandler;
				_ps = PlayerState.Stopped;
				if (this.Done != null)
				{
					this.Done();
				}
			}
		}

		public bool Loop { get; set; }

		public VideoFrame CurrentFrame
		{
			get
			{
				return _currentFrame;
			}
		}

		public event Action<VideoFrame> FrameChanged;

		public void Start(int frameNumber = 0)
		{
			if (_ps == PlayerState.Stopped)
			{
				// Seeding the clock from the frame number makes OnUpdate continue from that frame:
				// at 0.03, Start(60) sets it to 2000.
				_totalTime = frameNumber / _msFrameRate;
				// The pulse holds this handler, built by WeakEventHandler.Make with the player as
				// target and a lambda that unsubscribes it from FramePulsate; Stop and Finish
				// remove this same instance.
				_eventHandler = WeakEventHandler.Make(_pulse, this, delegate(VideoPlayer c, float p)
				{
					c.OnUpdate(p);
				}, delegate(IFramePulse s, Action<float> e)
				{
					s.FramePulsate -= e;
				});
				_pulse.FramePulsate += _eventHandler;
				_ps = PlayerState.Playing;
				PresentFrame(frameNumber);
				if (this.Started != null)
				{
					this.Started();
				}
			}
		}

		public event Action Started;

		public event Action Stopped;

		public event Action Looped;

		public event Action Done;

		public event Action<IVideoDecoder> DecoderChanged;

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		private void Dispose(bool disposing)
		{
			if (disposing)
			{
				Stop();
				_videoFrameSource.Dispose();
				_device.GraphicsContextualReady -= OnGfxContextualReady;
				_device.GraphicsContextualLost -= OnGfxContextualLost;
			}
		}

		~VideoPlayer()
		{
			Dispose(false);
		}

		private void OnGfxContextualReady()
		{
			if (_currentFrameNumber >= 0)
			{
				ChangeFrame(_currentFrameNumber);
			}
		}

		private void OnGfxContextualLost()
		{
			_currentFrame = null;
		}

		public VideoPlayer(IPlatform platform, IFramePulse pulse)
		{
			_threadEnv = platform.GameThreadEnvironment;
			_device = platform.GraphicsDevice;
			_device.GraphicsContextualReady += OnGfxContextualReady;
			_device.GraphicsContextualLost += OnGfxContextualLost;
			_pulse = pulse;
			_ps = PlayerState.Stopped;
			Loop = true;
			_videoFrameSource = new VideoFrameSource(platform.GraphicsDevice);
		}

		public VideoPlayer(IPlatform platform, IFramePulse pulse, IVideoDecoder decoder)
			: this(platform, pulse)
		{
			VideoDecoder = decoder;
		}

		private void OnUpdate(float elapsedTime)
		{
			if (!Pause && _ps == PlayerState.Playing)
			{
				_totalTime += elapsedTime;
				int frameNumber = MathHelper.Mod((int)(_totalTime * _msFrameRate), _totalFrames, _inverseTotalFrames);
				if (frameNumber != _currentFrameNumber)
				{
					// Reaching the last frame, or a number below the current one, ends a pass.
					// With Loop on, Looped fires only on the wrap. With Loop off, the frame is
					// pinned to the last one and Finish stops playback after that frame is shown.
					if (frameNumber == _totalFrames - 1 || frameNumber < _currentFrameNumber)
					{
						Action action = null;
						if (Loop)
						{
							if (frameNumber < _currentFrameNumber)
							{
								action = Looped;
							}
						}
						else
						{
							action = Finish;
							frameNumber = _totalFrames - 1;
						}
						// The frame is shown before the action runs, so Looped and Done handlers
						// see the new CurrentFrame.
						ChangeFrame(frameNumber);
						if (action != null)
						{
							action();
						}
					}
					else
					{
						ChangeFrame(frameNumber);
					}
				}
			}
		}

		private void ChangeFrame(int frame)
		{
			_currentFrameNumber = frame;
			_currentFrame = _videoFrameSource.GetFrame(frame);
			if (_currentFrame != null && this.FrameChanged != null)
			{
				this.FrameChanged(_currentFrame);
			}
		}
	}
}
