using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Evtero;
using Evtero.AudioPlayers;
using Evtero.Content;
using Evtero.Storage;
using Slots.Common.DeviceInfo;
using ValvoRix.Infrastructure.State;

namespace ValvoRix.Infrastructure.Sound
{
	/// <summary>
	/// Plays the sounds a package describes: the description file in the package folder names
	/// each song and effect by id. Nothing plays while the user has switched sounds off.
	/// </summary>
	public abstract class BaseSoundManager : ISoundManager
	{
		/// <summary>
		/// The description of a package's sounds, in the folder of its PackageInfo.
		/// </summary>
		private const string SOUND_FILE_NAME = "sounds.xml";

		private static UserSettings sm_userSettings;

		private readonly Game _game;
		private readonly PackageInfo _packageInfo;
		private readonly UserSettings _userSettings;

		private ZipFileStorage _storage;
		private IContentManager _contentManager;
		private Dictionary<string, Sound> _songs = new Dictionary<string, Sound>();
		private Dictionary<string, Sound> _effects = new Dictionary<string, Sound>();
		private readonly List<Sound> _pausedSounds = new List<Sound>();
		private readonly HashSet<Sound> _unpausedSounds = new HashSet<Sound>();
		private bool _isLoaded;

		public event Action OnSoundOptionsChanged;
		public event Action OnMusicOptionsChanged;

		protected BaseSoundManager(Game game, PackageInfo packageInfo, UserSettings userSettings)
		{
			_game = game;
			_packageInfo = packageInfo;
			_userSettings = userSettings;
		}

		/// <summary>
		/// The settings every manager made by Manager reads.
		/// </summary>
		public static void SubscribeToUserSettings(UserSettings userSettings)
		{
			sm_userSettings = userSettings;
		}

		/// <summary>
		/// A loaded manager of the package. Slots and mini-games read their packages the same way.
		/// </summary>
		public static SoundManager Manager(Game game, StateType stateType, PackageInfo packageInfo)
		{
			var manager = new SoundManager(game, packageInfo, sm_userSettings);
			manager.Load();
			return manager;
		}

		protected abstract void LoadSoundFile(Stream packageStream);

		protected abstract Dictionary<string, Sound> GetAllSongs();

		protected abstract Dictionary<string, Sound> GetAllEffects();

		protected IPlatform GetPlatform()
		{
			return _game.Platform;
		}

		protected IStorage GetStorage()
		{
			return _storage;
		}

		protected IContentManager GetContentManager()
		{
			return _contentManager;
		}

		private bool IsSoundEnabled
		{
			get { return _userSettings == null || _userSettings.SoundsEnabled; }
		}

		/// <summary>
		/// A package that cannot be opened, or that has no description, leaves the manager
		/// without sounds.
		/// </summary>
		public void Load()
		{
			if (_isLoaded)
				return;
			_isLoaded = true;

			var platform = GetPlatform();
			ZipFile zipFile = ZipFile.CreateZipFile(CompositeContentManager.GetStorage(platform, _packageInfo.PackageName), _packageInfo.PackageName, false);
			if (zipFile == null)
				return;

			_storage = new ZipFileStorage(zipFile, _packageInfo.Path);
			_contentManager = new HierarchicContentManager(_game, _storage);

			using (var stream = _storage.OpenStream(SOUND_FILE_NAME))
			{
				if (stream == null)
					return;
				LoadSoundFile(stream);
			}

			_songs = GetAllSongs() ?? new Dictionary<string, Sound>();
			_effects = GetAllEffects() ?? new Dictionary<string, Sound>();
		}

		public void Unload()
		{
			StopAll();
			foreach (var sound in AllSounds)
				sound.Dispose();
			_songs.Clear();
			_effects.Clear();
			_pausedSounds.Clear();
			_unpausedSounds.Clear();
			_isLoaded = false;
		}

		/// <summary>
		/// Pausing keeps the sounds that were playing, and resuming plays those again.
		/// </summary>
		public void Pause(bool pause)
		{
			if (pause)
			{
				foreach (var sound in AllSounds.Where(sound => sound.IsPlaying && !_unpausedSounds.Contains(sound)))
				{
					sound.Pause();
					_pausedSounds.Add(sound);
				}
				return;
			}

			foreach (var sound in _pausedSounds)
				sound.Resume();
			_pausedSounds.Clear();
		}

		/// <summary>
		/// Null for an id the package does not describe.
		/// </summary>
		public Sound LoadSound(string soundName)
		{
			Sound sound;
			if (_effects.TryGetValue(soundName, out sound) || _songs.TryGetValue(soundName, out sound))
				return sound;
			return null;
		}

		/// <summary>
		/// A sound already playing goes on, unless the call or its description forces a restart.
		/// A sound played with dontPause keeps playing while the manager is paused.
		/// </summary>
		public Sound Play(string soundName, bool looped = false, bool forcePlay = false, bool dontPause = false)
		{
			var sound = LoadSound(soundName);
			if (sound == null || !IsSoundEnabled)
				return sound;

			if (dontPause)
				_unpausedSounds.Add(sound);
			else
				_unpausedSounds.Remove(sound);

			if (sound.IsPlaying)
			{
				if (!forcePlay && !sound.ForcePlay)
					return sound;
				sound.Stop();
			}

			sound.Play(looped || sound.Looped);
			return sound;
		}

		public Sound Play(string soundName, bool loop)
		{
			return Play(soundName, loop, false);
		}

		public IEnumerable<Sound> Play(params string[] sounds)
		{
			return sounds.Select(name => Play(name)).Where(sound => sound != null).ToList();
		}

		/// <summary>
		/// A song streamed from the package on its own player; null for an unknown path.
		/// </summary>
		public StreamingPlayer CreateStreamedSound(string soundName)
		{
			Sound song;
			if (!_songs.TryGetValue(soundName, out song))
				return null;
			return song.Player as StreamingPlayer;
		}

		public void Stop(string soundName)
		{
			var sound = LoadSound(soundName);
			if (sound != null)
				sound.Stop();
		}

		public void StopAll()
		{
			foreach (var sound in AllSounds)
				sound.Stop();
		}

		private IEnumerable<Sound> AllSounds
		{
			get { return _effects.Values.Concat(_songs.Values); }
		}

		public virtual void Dispose()
		{
			Unload();
			if (_contentManager != null)
			{
				_contentManager.Dispose();
				_contentManager = null;
			}
			if (_storage != null)
			{
				_storage.Dispose();
				_storage = null;
			}
		}
	}
}
