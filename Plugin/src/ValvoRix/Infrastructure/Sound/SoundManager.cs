/*
 * Reads a package's sound list from XML and turns its songs and effects sections into Sound
 * objects keyed by id. LoadSoundFile must run before GetAllSongs or GetAllEffects, since both read
 * the parsed document. Effects are loaded whole through the content manager and played with a
 * SoundPlayer. Songs are opened from storage and decoded as Ogg Vorbis by a StreamingPlayer.
 */
using ValvoRix.Infrastructure.Sound;
using System;
using System.IO;
using System.Collections.Generic;
using Evtero;
using Evtero.Audio;
using Evtero.Audio.Ogg;
using Evtero.AudioPlayers;
using Slots.Common.DeviceInfo;

namespace ValvoRix.Infrastructure.Sound
{
	public sealed class SoundManager : BaseSoundManager
	{
		public SoundManager(Game game, PackageInfo packageInfo, UserSettings userSettings)
			: base(game, packageInfo, userSettings)
		{
			_platform = game.Platform;
		}

		public override void Dispose()
		{
			// Base disposal runs first, then the parsed XML is released and cleared so that a
			// second Dispose skips it.
			base.Dispose();

			if(_soundFile != null)
			{
				_soundFile.Dispose();
				_soundFile = null;
			}
		}

		protected override void LoadSoundFile(Stream packageStream)
		{
			_soundFile = Xml.Load(packageStream);
		}

		protected override Dictionary<string, Sound> GetAllSongs()
		{
			return GetSoundsByName("songs", LoadSongFromXml);
		}

		protected override Dictionary<string, Sound> GetAllEffects()
		{
			return GetSoundsByName("effects", LoadEffectFromXml);
		}

		#region Private Methods

		private Dictionary<string, Sound> GetSoundsByName(string name, Func<XmlNode, Sound> LoadSoundEffectFromXml)
		{
			// A null, empty or blank section name yields null rather than an empty dictionary.
			if (string.IsNullOrEmpty(name) || string.IsNullOrWhiteSpace(name))
				return null;

			var resultDictionary = new Dictionary<string, Sound>();
			var songsNode = _soundFile.Root.Element(name);

			// A missing section returns an empty dictionary.
			if(songsNode != null)
			{
				foreach (var effect in songsNode.Elements())
				{
					// Entries lacking an id or a path are skipped, and a repeated id makes
					// Dictionary.Add throw ArgumentException.
					if (effect.Attribute("id") == null || effect.Attribute("path") == null)
						continue;

					var songEffect = LoadSoundEffectFromXml(effect);
					if(songEffect != null)
						resultDictionary.Add(effect.Attribute("id"), songEffect);
				}
			}

			return resultDictionary;
		}

		private Sound LoadEffectFromXml(XmlNode effect)
		{
			var resource = GetContentManager().Load<SoundResource>(effect.Attribute("path"), null);

			if(resource != null)
			{
				// The attribute's presence sets the flag, then TryParse decides: looped="true"
				// gives true, "yes" fails to parse and resets it to false, and no attribute gives
				// false.
				bool looped = effect.Attribute("looped") != null;
				if(looped)
					bool.TryParse(effect.Attribute("looped"), out looped);

				bool forcePlay = effect.Attribute("force") != null;
				if(forcePlay)
					bool.TryParse(effect.Attribute("force"), out forcePlay);

				return new Sound(resource, new SoundPlayer(GetPlatform(), resource))
				{
					Looped = looped,
					ForcePlay = forcePlay
				};
			}

			// A missing resource returns null, which GetSoundsByName leaves out of its result.
			return null;
		}

		private Sound LoadSongFromXml(XmlNode effect)
		{
			Sound sound = null;

			using (var stream = GetStorage().OpenStream(effect.Attribute("path")))
			{
				if(stream != null)
				{
                    StreamingPlayer player;
                    // Decodes the stream as Ogg Vorbis using three buffers.
                    player = new StreamingPlayer(GetPlatform(),
                                               new OggVorbisDecoder(stream),
					/* Buffers */              3);
	

					if(player != null)
					{
						bool looped = effect.Attribute("looped") != null;
						if(looped)
							bool.TryParse(effect.Attribute("looped"), out looped);

						bool forcePlay = effect.Attribute("force") != null;
						if(forcePlay)
							bool.TryParse(effect.Attribute("force"), out forcePlay);

						sound = new Sound(player, null)
						{
							Looped = looped,
							ForcePlay = forcePlay
						};
					}
				}
			}

			// Returns null when storage gives no stream, so that song is left out of the
			// dictionary.
			return sound;
		}

		#endregion

		private Xml _soundFile;
		private IPlatform _platform;
	}
}
