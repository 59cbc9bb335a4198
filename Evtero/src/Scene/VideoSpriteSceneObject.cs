/*
 * Decodes the named video into a VideoFrameSource. Each update picks a looping frame index from
 * the elapsed time summed in UpdateSelf, and each draw asks the frame source for that index and
 * renders its texture at the model's world transform. Time advances only through UpdateSelf, so
 * drawing without updates keeps showing the same frame.
 */
using Evtero.Content;
using Evtero.Graphics;
using Evtero.Video;

namespace Evtero.Scene
{
    /// <summary>
    /// A video shown as an animated sprite: frames are taken straight from its frame source at
    /// the video's frame rate, looping, without a player.
    /// </summary>
    public class VideoSpriteSceneObject : SceneObject
    {
        private string _videoName;
        private float _time;

        public VideoSpriteSceneObject(Game game, IContentManager contentManager)
            : base(game, contentManager)
        {
            TextureRenderer = new TextureRenderer { DimensionSource = DimensionSource.Video };
            if (game != null)
            {
                FrameSource = new VideoFrameSource(game.GraphicsDevice);
            }
        }

        public VideoFrameSource FrameSource { get; private set; }

        public TextureRenderer TextureRenderer { get; private set; }

        public string VideoName
        {
            get { return _videoName; }
            set
            {
                _videoName = value;
                if (IsInitialized)
                {
                    LoadComponentGfxContent();
                }
            }
        }

        /// <summary>
        /// The frame shown now.
        /// </summary>
        public int Frame { get; private set; }

        protected override void LoadComponentGfxContent()
        {
            base.LoadComponentGfxContent();
            // The decoder is set only once. After the first successful load, a new VideoName does
            // not replace it.
            if (FrameSource == null || FrameSource.Decoder != null || string.IsNullOrEmpty(_videoName) || ContentManager == null)
            {
                return;
            }
            // If the factory returns null, Decoder stays null and the next load tries again.
            FrameSource.Decoder = Game.Platform.ContentProviderFactory.GetVideoDecoder(ContentManager.OpenStream(_videoName));
        }

        protected override void UpdateSelf(GameTime time)
        {
            var decoder = FrameSource != null ? FrameSource.Decoder : null;
            // A TotalFrames of zero would make the modulo below divide by zero, so updates stop
            // there.
            if (decoder == null || decoder.Description.TotalFrames == 0)
            {
                return;
            }
            // _time keeps growing, and the modulo folds it back into range. For example, 2.5 s at
            // 24 fps with 48 frames gives (int)60 % 48 = 12.
            _time += (float)time.ElapsedTime.TotalSeconds;
            Frame = (int)(_time * decoder.Description.FrameRate) % (int)decoder.Description.TotalFrames;
        }

        protected override bool DrawSelf(GameTime time, SpriteBatchManager manager)
        {
            // If the source returns no frame for the index, nothing is drawn and false is
            // returned.
            var frame = FrameSource != null ? FrameSource.GetFrame(Frame) : null;
            if (frame == null)
            {
                return false;
            }
            TextureRenderer.Texture = frame.FrameTexture;
            var model = Model;
            return TextureRenderer.Draw(model.TransformLocalToWorld(Vector2D.Zero), Vector2D.Zero,
                model.WorldAngle * (float)System.Math.PI / 180f, model.WorldScale, model.WorldColor, model.Size, manager);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && FrameSource != null)
            {
                FrameSource.Dispose();
            }
            base.Dispose(disposing);
        }
    }
}
