/*
 * Loads its sprite sheet when graphics content loads. It draws frame zero at a width of the model
 * width times Numeric.Fraction, and takes the same share of the source rectangle, so the image is
 * cut rather than squeezed.
 */
using Evtero.Graphics;

namespace Evtero.Scene.Widgets
{
    /// <summary>
    /// Shows the first frame of its sprite cut to the fraction of Numeric, from the left.
    /// </summary>
    public class ProgressBar : SceneObject
    {
        private readonly Numeric _numeric = new Numeric();
        private SpriteFrameSheet _sheet;

        public ProgressBar(Game game, Content.IContentManager contentManager)
            : base(game, contentManager)
        {
        }

        public Numeric Numeric
        {
            get { return _numeric; }
        }

        public string SpriteName { get; set; }

        protected override void LoadComponentGfxContent()
        {
            base.LoadComponentGfxContent();
            // A null or empty SpriteName keeps any sheet loaded earlier.
            if (!string.IsNullOrEmpty(SpriteName) && ContentManager != null)
            {
                _sheet = ContentManager.Load<SpriteFrameSheet>(SpriteName);
            }
        }

        protected override bool DrawSelf(GameTime time, SpriteBatchManager manager)
        {
            // A fraction of zero or less draws nothing and returns false.
            if (_sheet == null || _sheet.GetFrames().Length == 0 || _numeric.Fraction <= 0)
            {
                return false;
            }
            float fraction = _numeric.Fraction;
            var source = _sheet[0].SourceRectangle;
            var position = Model.TransformLocalToWorld(Vector2D.Zero);
            var scale = Model.WorldScale;
            // For example, width 200, scale 1 and fraction 0.25 over a 128-wide source give a
            // destination 50 wide and a source 32 wide.
            manager.Draw(_sheet.Texture,
                new RectangleF(position.X, position.Y, Model.Size.Width * fraction * scale.X, Model.Size.Height * scale.Y),
                new Rectangle(source.X, source.Y, (int)(source.Width * fraction), source.Height), Model.WorldColor);
            return true;
        }
    }
}
