using Evtero.AudioPlayers;

namespace MinigameEngine.Infrastructure.Executor.OnceExecute
{
	/// <summary>
	/// Plays a streamed sound; done when the sound ends (a looping one is done as soon as it starts).
	/// Nothing plays while sounds are switched off.
	/// </summary>
	public class StreamSoundExecute : BaseOnceExecute
	{
		private readonly StreamingPlayer _player;
		private readonly bool _loop;

		public StreamSoundExecute(StreamingPlayer player, bool loop, bool isInitial)
			: base(isInitial)
		{
			_player = player;
			_loop = loop;
		}

		public string SharedArea { get; set; }

		public override void Start()
		{
			if (!MiniGameExecute.IsSoundEnabled || _player.IsDisposed)
			{
				RaiseDoneEvent();
				return;
			}

			_player.PlayingFinished -= OnPlayingFinished;
			_player.Looping = _loop;
			if (_loop)
			{
				_player.Play();
				RaiseDoneEvent();
				return;
			}

			_player.PlayingFinished += OnPlayingFinished;
			_player.Stop();
			_player.Play();
		}

		/// <summary>
		/// Stops the sound; the player is kept for the next run of a shared executor.
		/// </summary>
		public override void Dispose()
		{
			_player.PlayingFinished -= OnPlayingFinished;
			if (!_player.IsDisposed)
			{
				_player.Stop();
			}
		}

		/// <summary>
		/// Releases the player for good.
		/// </summary>
		public void Release()
		{
			Dispose();
			_player.Dispose();
		}

		private void OnPlayingFinished()
		{
			_player.PlayingFinished -= OnPlayingFinished;
			RaiseDoneEvent();
		}
	}
}
