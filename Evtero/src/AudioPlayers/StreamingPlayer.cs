using Evtero.Audio;

namespace Evtero.AudioPlayers
{
	/// <summary>
	/// Plays a sound decoded as it goes (see AbstractPlayer: the output is a silent stand-in, so
	/// the buffers are not filled). The decoder is owned and disposed with the player.
	/// </summary>
	public class StreamingPlayer : AbstractPlayer
	{
		private readonly IAudioDecoder _decoder;

		private readonly double _duration;

		public StreamingPlayer(IPlatform platform, IAudioDecoder decoder, int buffers = 3)
			: base(platform)
		{
			_decoder = decoder;
			_duration = decoder != null ? decoder.Duration : 0.0;
		}

		protected override double Duration
		{
			get { return _duration; }
		}

		protected override void OnDispose()
		{
			if (_decoder != null)
			{
				_decoder.Dispose();
			}
		}
	}
}
