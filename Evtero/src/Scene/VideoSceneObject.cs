/*
 * Opens the named video through the content manager, gives the platform's decoder to a
 * VideoPlayer, and draws the player's current frame at the model's world transform. A new
 * VideoName clears the loaded flag and reloads at once if the object is initialized; otherwise
 * loading waits for LoadComponentGfxContent. Deinitialize stops the player and Dispose disposes
 * it.
 */
using System.IO;
using Evtero.Content;
using Evtero.Graphics;
using Evtero.Video;

namespace Evtero.Scene
{
    /// <summary>
    /// Plays a video (VideoName, opened with the object's content) and shows its current frame.
    /// The player runs on the object's frame pulse, so it pauses while the object is inactive.
    /// </summary>
    public class VideoSceneObject : SceneObject
    {
        private string _videoName;
        private bool _loaded;

        public VideoSceneObject(Game game, IContentManager contentManager)
            : this(game, contentManager, null)
        {
        }

        public VideoSceneObject(Game game, IContentManager contentManager, VideoPlayer videoPlayer)
            : base(game, contentManager)
        {
            TextureRenderer = new TextureRenderer();
            // A player given by the caller is used as is. Otherwise one is made on the platform
            // and this object's FramePulse. With a null game the player stays null, and loading
            // and drawing then do nothing.
            VideoPlayer = videoPlayer ?? (game != null ? new VideoPlayer(game.Platform, FramePulse) : null);
        }

        public VideoPlayer VideoPlayer { get; set; }

        public TextureRenderer TextureRenderer { get; private set; }

        public string VideoName
        {
            get { return _videoName; }
            set
            {
                if (_videoName != value)
                {
                    _videoName = value;
                    // Clearing the flag lets the guard in LoadComponentGfxContent pass, so the new
                    // name's decoder replaces the old one.
                    _loaded = false;
                    if (IsInitialized)
                    {
                        LoadComponentGfxContent();
                    }
                }
            }
        }

        protected override void LoadComponentGfxContent()
        {
            base.LoadComponentGfxContent();
            // A null or empty name returns here and leaves the previous decoder on the player.
            if (_loaded || VideoPlayer == null || string.IsNullOrEmpty(_videoName) || ContentManager == null || Game == null)
            {
                return;
            }
            Stream stream = ContentManager.OpenStream(_videoName);
            var decoder = Game.Platform.ContentProviderFactory.GetVideoDecoder(stream);
            // With no decoder, _loaded stays false, so the next load tries the same name again.
            if (decoder != null)
            {
                VideoPlayer.VideoDecoder = decoder;
                _loaded = true;
            }
        }

        protected override bool DrawSelf(GameTime time, SpriteBatchManager manager)
        {
            if (VideoPlayer == null || VideoPlayer.CurrentFrame == null)
            {
                return false;
            }
            var model = Model;
            TextureRenderer.Texture = VideoPlayer.CurrentFrame.FrameTexture;
            // Unless the size comes from the model or a custom value, the model's Size becomes
            // what DrawSize gives for the frame texture.
            if (TextureRenderer.Texture != null && TextureRenderer.DimensionSource != DimensionSource.Model &&
                TextureRenderer.DimensionSource != DimensionSource.Custom)
            {
                model.Size = TextureRenderer.DrawSize(model.Size);
            }
            // The model keeps its angle in degrees and the renderer takes radians, so 90 becomes
            // about 1.5708.
            return TextureRenderer.Draw(model.TransformLocalToWorld(Vector2D.Zero), Vector2D.Zero,
                model.WorldAngle * (float)System.Math.PI / 180f, model.WorldScale, model.WorldColor, model.Size, manager);
        }

        public override void Deinitialize()
        {
            if (VideoPlayer != null)
            {
                VideoPlayer.Stop();
            }
            base.Deinitialize();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && VideoPlayer != null)
            {
                VideoPlayer.Dispose();
            }
            base.Dispose(disposing);
        }
    }
}
