/*
 * Wraps a loaded sound in a player that is created on demand. Content loading builds the player
 * from SoundName, and Play loads first if the player is still missing. Volume and looping are
 * pushed to the player whenever the model or Loop changes, and again before each play. Leaving the
 * scene stops playback, and disposing releases the player.
 */
using Evtero.AudioPlayers;
using Evtero.Content;

namespace Evtero.Scene
{
    /// <summary>
    /// A sound of a scene (SoundName, loaded with the object's content); it draws nothing and
    /// stops when taken out of the scene.
    /// </summary>
    public class BaseSoundSceneObject : SceneObject
    {
        private readonly SoundSceneObjectModel _soundModel = new SoundSceneObjectModel();
        private bool _loop;

        public BaseSoundSceneObject(Game game, IContentManager contentManager)
            : base(game, contentManager)
        {
            // Changes to the sound model reach the player at once when one exists; otherwise they
            // are applied after loading.
            _soundModel.Changed += model => ApplySettings();
        }

        public string SoundName { get; set; }

        public AbstractPlayer Player { get; private set; }

        public SoundSceneObjectModel SoundModel
        {
            get { return _soundModel; }
        }

        public bool Loop
        {
            get { return _loop; }
            set
            {
                _loop = value;
                ApplySettings();
            }
        }

        public void Play()
        {
            if (Player == null)
            {
                // Play can run before content is loaded. If SoundName is empty or loading returns
                // null, Player stays null and nothing plays.
                LoadComponentGfxContent();
            }
            if (Player != null)
            {
                ApplySettings();
                Player.Play();
            }
        }

        public void Stop()
        {
            if (Player != null)
            {
                Player.Stop();
            }
        }

        protected override void LoadComponentGfxContent()
        {
            base.LoadComponentGfxContent();
            // The Player == null check keeps a second load from replacing the player already made.
            if (Player == null && !string.IsNullOrEmpty(SoundName) && ContentManager != null && Game != null)
            {
                var resource = ContentManager.Load<SoundResource>(SoundName);
                if (resource != null)
                {
                    Player = new SoundPlayer(Game.Platform, resource);
                    ApplySettings();
                }
            }
        }

        private void ApplySettings()
        {
            if (Player != null)
            {
                Player.Volume = _soundModel.Volume;
                Player.Looping = _loop;
            }
        }

        public override void Deinitialize()
        {
            Stop();
            base.Deinitialize();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && Player != null)
            {
                Player.Dispose();
                // Cleared so that Stop and ApplySettings skip it afterwards.
                Player = null;
            }
            base.Dispose(disposing);
        }
    }
}
