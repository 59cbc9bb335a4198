namespace Evtero.AudioPlayers
{
	/// <summary>
	/// Plays a sound resource held in memory (see AbstractPlayer: the output is a silent stand-in).
	/// The resource stays its loader's.
	/// </summary>
	public class SoundPlayer : AbstractPlayer
	{
		private readonly SoundResource _resource;

		public SoundPlayer(IPlatform platform, SoundResource resource)
			: base(platform)
		{
			_resource = resource;
		}

		protected override double Duration
		{
			get { return _resource != null ? _resource.Duration : 0.0; }
		}
	}
}
