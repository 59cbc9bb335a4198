using System;
using System.Threading;

namespace Evtero.AudioPlayers
{
	/// <summary>
	/// Plays one sound. The sound output is a device that does not exist here: a player is a plain
	/// stand-in for it that plays silently. Its state is real: Play starts the sound's length
	/// running, Pause and Resume hold and continue it, and at the end the player either starts
	/// again (Looping) or stops and raises PlayingFinished on the game thread.
	/// </summary>
	public abstract class AbstractPlayer : IDisposable
	{
		private readonly IThreadEnvironment _threadEnv;

		private readonly object _lock = new object();

		private Timer _timer;

		private DateTime _startedAt;

		private TimeSpan _played;

		private int _run;

		protected AbstractPlayer(IPlatform platform)
		{
			_threadEnv = platform != null ? platform.GameThreadEnvironment : null;
			State = PlayerState.Stopped;
			Volume = 1f;
		}

		public event Action PlayingFinished;

		public PlayerState State { get; private set; }

		public float Volume { get; set; }

		public bool Looping { get; set; }

		public bool IsDisposed
		{
			get { return State == PlayerState.Disposed; }
		}

		/// <summary>
		/// Length of the sound in seconds.
		/// </summary>
		protected abstract double Duration { get; }

		/// <summary>
		/// Starts from the beginning, also while playing or paused.
		/// </summary>
		public void Play()
		{
			lock (_lock)
			{
				CheckDisposed();
				_played = TimeSpan.Zero;
				Run();
			}
		}

		public void Pause()
		{
			lock (_lock)
			{
				if (State == PlayerState.Playing)
				{
					_played += DateTime.UtcNow - _startedAt;
					Halt(PlayerState.Paused);
				}
			}
		}

		public void Resume()
		{
			lock (_lock)
			{
				if (State == PlayerState.Paused)
				{
					Run();
				}
			}
		}

		public void Stop()
		{
			lock (_lock)
			{
				if (State == PlayerState.Playing || State == PlayerState.Paused)
				{
					_played = TimeSpan.Zero;
					Halt(PlayerState.Stopped);
				}
			}
		}

		public void Dispose()
		{
			lock (_lock)
			{
				if (State != PlayerState.Disposed)
				{
					Halt(PlayerState.Disposed);
					OnDispose();
				}
			}
		}

		protected virtual void OnDispose()
		{
		}

		private void Run()
		{
			Halt(PlayerState.Playing);
			_startedAt = DateTime.UtcNow;
			TimeSpan left = TimeSpan.FromSeconds(Duration) - _played;
			int run = _run;
			_timer = new Timer(_ => OnEnd(run), null, left > TimeSpan.Zero ? left : TimeSpan.Zero, Timeout.InfiniteTimeSpan);
		}

		/// <summary>
		/// Cancels the running timer; a timer already firing sees the run number changed.
		/// </summary>
		private void Halt(PlayerState state)
		{
			_run++;
			if (_timer != null)
			{
				_timer.Dispose();
				_timer = null;
			}
			State = state;
		}

		private void OnEnd(int run)
		{
			lock (_lock)
			{
				if (run != _run || State != PlayerState.Playing)
				{
					return;
				}
				_played = TimeSpan.Zero;
				if (Looping)
				{
					Run();
					return;
				}
				Halt(PlayerState.Stopped);
			}
			if (_threadEnv != null)
			{
				ContextMarshaller.Marshal(_threadEnv, delegate
				{
					RaisePlayingFinished();
				});
			}
			else
			{
				RaisePlayingFinished();
			}
		}

		private void RaisePlayingFinished()
		{
			Action handler = PlayingFinished;
			if (handler != null)
			{
				handler();
			}
		}

		private void CheckDisposed()
		{
			if (State == PlayerState.Disposed)
			{
				throw new ObjectDisposedException(GetType().Name);
			}
		}
	}
}
