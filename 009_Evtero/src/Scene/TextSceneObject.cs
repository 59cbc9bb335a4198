using System.Globalization;
using Evtero.Content;
using Evtero.Graphics;

namespace Evtero.Scene
{
    /// <summary>
    /// A line of text in a bitmap font (FontName, loaded with the object's graphics).
    /// </summary>
    public class TextSceneObject : BaseTextLabel
    {
        private static readonly PropertyMap _propertyMap = CreatePropertyMap<TextSceneObject>();

        private TextLineRenderer _textLineRenderer = new TextLineRenderer();

        public TextSceneObject()
        {
        }

        public TextSceneObject(Game game, IContentManager contentManager)
            : this(game, contentManager, null)
        {
        }

        public TextSceneObject(Game game, IContentManager contentManager, string fontName)
            : base(game, contentManager, fontName)
        {
        }

        protected override PropertyMap GetPropertyMap()
        {
            return _propertyMap;
        }

        public TextLineRenderer TextLineRenderer
        {
            get { return _textLineRenderer; }
            set { _textLineRenderer = value; }
        }

        public override string Text
        {
            get { return _textLineRenderer.Text; }
            set { _textLineRenderer.Text = value; }
        }

        /// <summary>
        /// Shows a number as plain digits.
        /// </summary>
        public long Num
        {
            set { Text = value.ToString(CultureInfo.InvariantCulture); }
        }

        protected override void LoadComponentGfxContent()
        {
            base.LoadComponentGfxContent();
            if (!string.IsNullOrEmpty(FontName) && ContentManager != null)
            {
                _textLineRenderer.GlyphMap = ContentManager.Load<GlyphMap>(FontName);
            }
        }

        protected override bool DrawSelf(GameTime time, SpriteBatchManager manager)
        {
            return _textLineRenderer.Draw(Model, manager);
        }
    }
}
