/*
 * A text label whose Text reads and writes a MultilineTextRenderer. Each draw hands the object's
 * model to that renderer, which wraps the text to the model's width and draws the lines into its
 * box.
 */
using Evtero.Content;
using Evtero.Graphics;

namespace Evtero.Scene
{
    /// <summary>
    /// Text over several lines, wrapped to the model's width.
    /// </summary>
    public class MultilineTextLabel : BaseTextLabel
    {
        private readonly MultilineTextRenderer _textRenderer = new MultilineTextRenderer();

        public MultilineTextLabel()
        {
        }

        public MultilineTextLabel(Game game, IContentManager contentManager, string fontName)
            : base(game, contentManager, fontName)
        {
        }

        public MultilineTextRenderer TextRenderer
        {
            get { return _textRenderer; }
        }

        public override string Text
        {
            get { return _textRenderer.Text; }
            set { _textRenderer.Text = value; }
        }

        protected override bool DrawSelf(GameTime time, SpriteBatchManager manager)
        {
            // The renderer's result becomes IsInterruptBatch; it is false when no glyph map is
            // set, the text is empty, or no glyph drew.
            return _textRenderer.Draw(Model, manager);
        }
    }
}
