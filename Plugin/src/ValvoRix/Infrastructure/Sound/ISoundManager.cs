/*
 * Sound manager contract: it loads and unloads assets, pauses, plays sounds by name with loop,
 * force and pause options or several at once, creates streamed players, stops sounds, and raises
 * option change events.
 */
using System;
using System.Collections.Generic;
using Evtero.AudioPlayers;

namespace ValvoRix.Infrastructure.Sound
{
	public interface ISoundManager : IDisposable
	{
		void Load();
		void Unload();
		void Pause(bool pause);

		Sound LoadSound(string soundName);

		Sound Play(string soundName, bool looped = false, bool forcePlay = false, bool dontPause = false);
		/// <summary>
		/// A call such as Play(name, true) binds to this overload, because the longer one would
		/// need defaults filled in.
		/// </summary>
		Sound Play(string soundName, bool loop);
		StreamingPlayer CreateStreamedSound(string soundName);

		void Stop(string soundName);
		void StopAll();

		event Action OnSoundOptionsChanged;
		event Action OnMusicOptionsChanged;

		IEnumerable<Sound> Play(params string[] sounds);
	}
}
