using System.Threading.Tasks;
using Evtero.Content;
using Evtero.Graphics;

namespace Evtero.Scene
{
    /// <summary>
    /// Shows a frame of a sprite sheet (SpriteName, loaded with the object's graphics or by
    /// LoadAsync) over its model.
    /// </summary>
    public class SpriteSceneObject : SceneObject
    {
        private Sprite _sprite = new Sprite();

        public SpriteSceneObject(Game game, IContentManager contentManager)
            : this(game, contentManager, null)
        {
        }

        public SpriteSceneObject(Game game, IContentManager contentManager, string spriteName)
            : base(game, contentManager)
        {
            SpriteName = spriteName;
        }

        public string SpriteName { get; set; }

        public Sprite Sprite
        {
            get { return _sprite; }
            set { _sprite = value; }
        }

        /// <summary>
        /// The sprite shown in the normal state; the same sprite as Sprite.
        /// </summary>
        public Sprite NormalSprite
        {
            get { return _sprite; }
        }

        /// <summary>
        /// Loads the sprite sheet off the calling thread and sets it when done.
        /// </summary>
        public override async Task LoadAsync()
        {
            if (_sprite.SpriteFrameSheet != null || string.IsNullOrEmpty(SpriteName) || ContentManager == null)
            {
                return;
            }
            var name = SpriteName;
            var sheet = await Task.Run(() => ContentManager.Load<SpriteFrameSheet>(name)).ConfigureAwait(false);
            SetSheet(sheet);
        }

        protected override void LoadComponentGfxContent()
        {
            base.LoadComponentGfxContent();
            if (_sprite.SpriteFrameSheet == null && !string.IsNullOrEmpty(SpriteName) && ContentManager != null)
            {
                SetSheet(ContentManager.Load<SpriteFrameSheet>(SpriteName));
            }
        }

        /// <summary>
        /// Sets the sheet; a model without a size takes the frame's size, as do models of sprites
        /// sized by their source.
        /// </summary>
        private void SetSheet(SpriteFrameSheet sheet)
        {
            _sprite.SpriteFrameSheet = sheet;
            if (sheet == null || sheet.GetFrames().Length == 0)
            {
                return;
            }
            var frames = sheet.GetFrames();
            var frame = frames[System.Math.Max(0, System.Math.Min(_sprite.Frame, frames.Length - 1))];
            var source = _sprite.DimensionSource;
            if (Model.Size.IsEmpty && (source == DimensionSource.None || source == DimensionSource.Frame ||
                source == DimensionSource.Source || source == DimensionSource.ImageSize))
            {
                Model.Size = frame.Dimension;
            }
        }

        protected override void UnloadComponentGfxContent()
        {
            // The sheet belongs to the content manager, which unloads it.
            _sprite.SpriteFrameSheet = null;
            base.UnloadComponentGfxContent();
        }

        protected override bool DrawSelf(GameTime time, SpriteBatchManager manager)
        {
            var model = Model;
            return _sprite.Draw(model.TransformLocalToWorld(Vector2D.Zero), Vector2D.Zero,
                model.WorldAngle * (float)System.Math.PI / 180f, model.WorldScale, model.WorldColor, model.Size, manager);
        }
    }
}
