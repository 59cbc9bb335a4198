using System;
using Evtero.AudioPlayers;

namespace ValvoRix.Infrastructure.Sound
{
	/// <summary>
	/// One named sound of a package: its player and, for an effect loaded whole, the resource the
	/// player plays. Looped and ForcePlay come from the package description.
	/// </summary>
	public class Sound : IDisposable
	{
		public Sound(SoundResource resource, AbstractPlayer player)
		{
			Resource = resource;
			Player = player;
		}

		public Sound(AbstractPlayer player, SoundResource resource)
			: this(resource, player)
		{
		}

		public SoundResource Resource { get; private set; }

		public AbstractPlayer Player { get; private set; }

		public bool Looped { get; set; }

		public bool ForcePlay { get; set; }

		public bool IsPlaying
		{
			get { return Player.State == PlayerState.Playing; }
		}

		public event Action OnPlayingFinished
		{
			add { Player.PlayingFinished += value; }
			remove { Player.PlayingFinished -= value; }
		}

		/// <summary>
		/// Plays as the package describes it.
		/// </summary>
		public void Play()
		{
			Play(Looped);
		}

		public void Play(bool looped)
		{
			Player.Looping = looped;
			Player.Play();
		}

		public void Stop()
		{
			if (Player.State == PlayerState.Playing || Player.State == PlayerState.Paused)
				Player.Stop();
		}

		public void Pause()
		{
			if (Player.State == PlayerState.Playing)
				Player.Pause();
		}

		public void Resume()
		{
			if (Player.State == PlayerState.Paused)
				Player.Resume();
		}

		public void Dispose()
		{
			if (!Player.IsDisposed)
				Player.Dispose();
		}
	}
}
