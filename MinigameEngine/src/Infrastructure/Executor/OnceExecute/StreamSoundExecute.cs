using Evtero.AudioPlayers;

namespace MinigameEngine.Infrastructure.Executor.OnceExecute
{
	/// <summary>
	/// Plays a streamed sound; done when the sound ends (a looping one is done as soon as it starts).
	/// Nothing plays while sounds are switched off. The player belongs to SharedExecutes, so the
	/// end of a run leaves the sound playing; Release stops it.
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

		public override void Dispose()
		{
			_player.PlayingFinished -= OnPlayingFinished;
		}

		/// <summary>
		/// Stops the sound and releases the player for good.
		/// </summary>
		public void Release()
		{
			Dispose();
			if (!_player.IsDisposed)
			{
				_player.Stop();
				_player.Dispose();
			}
		}

		private void OnPlayingFinished()
		{
			_player.PlayingFinished -= OnPlayingFinished;
			RaiseDoneEvent();
		}
	}
}
