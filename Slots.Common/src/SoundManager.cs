/*
 * Caches each sound resource by name on first use and starts players for it, keeping each running
 * player in _playing until the player finishes or is stopped. Short sounds get a new SoundPlayer
 * on every call. Streamed sounds get a StreamingPlayer that is also indexed by name in _streamed,
 * so starting the same name again stops the earlier player. Stop, StopAllExceptOneSong and Dispose
 * stop and dispose players through one private helper, and Dispose then releases the cached
 * resources.
 */
using System;
using System.Collections.Generic;
using Evtero;
using Evtero.AudioPlayers;
using Evtero.Content;
using Slots.Common.DeviceInfo;
using SceneButton = Evtero.Scene.Widgets.AbstractButton;
using SceneV2Button = Evtero.SceneV2.Widgets.AbstractButton;

namespace Slots.Common
{
    /// <summary>
    /// Plays the app's sounds from its content (short ones kept loaded, music streamed) while the
    /// player's sound setting is on, and gives buttons their click.
    /// </summary>
    public class SoundManager : IDisposable
    {
        /// <summary>
        /// This name is both the cache key and the name that Load preloads, so a click plays from
        /// the cache without loading.
        /// </summary>
        private const string ButtonClickSound = "button_click";

        private readonly IPlatform _platform;
        private readonly IContentManager _contentManager;
        private readonly UserSettings _userSettings;
        /// <summary>
        /// Holds resources by sound name; each is loaded once, shared by every player, and released
        /// only in Dispose.
        /// </summary>
        private readonly Dictionary<string, SoundResource> _sounds = new Dictionary<string, SoundResource>();
        /// <summary>
        /// Holds players that have been started and have not yet finished or been stopped; Start
        /// adds to it, and both PlayingFinished and Stop remove from it.
        /// </summary>
        private readonly List<AbstractPlayer> _playing = new List<AbstractPlayer>();
        /// <summary>
        /// Holds the streams started by PlayStreamedSound, keyed by name; players returned by
        /// CreateStreamedSound are not recorded here.
        /// </summary>
        private readonly Dictionary<string, AbstractPlayer> _streamed = new Dictionary<string, AbstractPlayer>();

        public SoundManager(IPlatform platform, IContentManager contentManager, UserSettings userSettings)
        {
            _platform = platform;
            _contentManager = contentManager;
            _userSettings = userSettings;
        }

        /// <summary>
        /// Buttons subscribed from now on give no click.
        /// </summary>
        public static bool DisableClickSound { get; set; }

        /// <summary>
        /// Loads the click sound that every subscribed button plays.
        /// </summary>
        public void Load()
        {
            PreloadSound(ButtonClickSound);
        }

        /// <summary>
        /// Only fills the cache: nothing plays, and the sound setting is not checked.
        /// </summary>
        public void PreloadSound(string name)
        {
            GetResource(name);
        }

        public void Subscribe(params SceneButton[] buttons)
        {
            foreach (var button in buttons)
            {
                // DisableClickSound is read when a button subscribes, so setting it later does not
                // remove handlers already added; null buttons are skipped.
                if (button != null && !DisableClickSound)
                {
                    // The handler ignores its arguments, and each call adds another handler, so
                    // subscribing a button twice plays two clicks.
                    button.Up += (b, down, up) => PlayButtonClick();
                }
            }
        }

        public void Subscribe(params SceneV2Button[] buttons)
        {
            foreach (var button in buttons)
            {
                if (button != null && !DisableClickSound)
                {
                    // Subscribing the same button twice adds this handler twice.
                    button.Clicked += PlayButtonClick;
                }
            }
        }

        public void PlayButtonClick()
        {
            PlaySound(ButtonClickSound);
        }

        /// <summary>
        /// The player of the sound, or null when sounds are off.
        /// </summary>
        public AbstractPlayer PlaySound(string name, bool loop = false)
        {
            // The sound setting is checked on each call, so turning sounds off does not stop
            // sounds that are already playing.
            if (!_userSettings.SoundsEnabled)
            {
                return null;
            }
            // A fresh player is made on each call over the shared cached resource, so the same
            // sound can overlap itself.
            return Start(new SoundPlayer(_platform, GetResource(name)), loop);
        }

        public StreamingPlayer CreateStreamedSound(string name)
        {
            // The player is neither started nor tracked here and belongs to the caller, though its
            // resource still goes into the cache.
            return new StreamingPlayer(_platform, GetResource(name).CreateDecoder());
        }

        public StreamingPlayer PlayStreamedSound(string name, bool loop = false)
        {
            // Stops any earlier stream of this name first, even when sounds are off, so a repeated
            // call replaces the music rather than layering it.
            StopStreamedSound(name);
            if (!_userSettings.SoundsEnabled)
            {
                return null;
            }
            // The cast holds because Start returns the same player it was given.
            var player = (StreamingPlayer)Start(CreateStreamedSound(name), loop);
            _streamed[name] = player;
            return player;
        }

        public void StopStreamedSound(string name)
        {
            AbstractPlayer player;
            // A name with no recorded stream leaves everything unchanged.
            if (_streamed.TryGetValue(name, out player))
            {
                _streamed.Remove(name);
                Stop(player);
            }
        }

        /// <summary>
        /// Stops every sound but the streamed one of that name.
        /// </summary>
        public void StopAllExceptOneSong(string name)
        {
            AbstractPlayer kept;
            // kept stays null when the name has no recorded stream, and then every player is
            // stopped.
            _streamed.TryGetValue(name, out kept);
            // Iterates over a copy because Stop removes players from _playing.
            foreach (var player in _playing.ToArray())
            {
                if (player != kept)
                {
                    Stop(player);
                }
            }
            // All other streams were stopped above, so the index is rebuilt holding only the kept
            // entry.
            _streamed.Clear();
            if (kept != null)
            {
                _streamed[name] = kept;
            }
        }

        public void Stop()
        {
            foreach (var player in _playing.ToArray())
            {
                Stop(player);
            }
            // Every player has been stopped, so the stream index is emptied as well.
            _streamed.Clear();
        }

        public void Pause(bool pause)
        {
            // Reaches only players in _playing; a player from CreateStreamedSound that was never
            // started here is not paused or resumed.
            foreach (var player in _playing)
            {
                if (pause)
                {
                    player.Pause();
                }
                else
                {
                    player.Resume();
                }
            }
        }

        public void Dispose()
        {
            // Players are stopped first, and only then are the resources they read from disposed.
            Stop();
            foreach (var sound in _sounds.Values)
            {
                sound.Dispose();
            }
            _sounds.Clear();
        }

        /// <summary>
        /// The content path of a sound's name: the app names its sounds with their extension
        /// ("Bonus.ogg"), in the sounds folder the content manager reads.
        /// </summary>
        protected virtual string GetFileName(string name)
        {
            // Uses the name unchanged here; a subclass can map names to other content paths.
            return name;
        }

        private SoundResource GetResource(string name)
        {
            SoundResource resource;
            // A name is loaded only once; if Load throws, nothing is cached and the next call
            // tries again.
            if (!_sounds.TryGetValue(name, out resource))
            {
                resource = _contentManager.Load<SoundResource>(GetFileName(name));
                _sounds[name] = resource;
            }
            return resource;
        }

        private AbstractPlayer Start(AbstractPlayer player, bool loop)
        {
            // Looping is set before Play so that the first pass already loops.
            player.Looping = loop;
            // A finished player removes itself from _playing but is not disposed here, unlike in
            // Stop.
            player.PlayingFinished += () => _playing.Remove(player);
            _playing.Add(player);
            player.Play();
            return player;
        }

        private void Stop(AbstractPlayer player)
        {
            // A later removal by PlayingFinished does no harm, because List.Remove just returns
            // false.
            _playing.Remove(player);
            player.Stop();
            player.Dispose();
        }
    }
}
