using System.Globalization;
using Evtero.Actions;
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

        /// <summary>
        /// An action counting the number shown up (or down) to the value over the duration (ms),
        /// keeping the text's thousands separators when it has them; null when the text is not a
        /// number or already shows the value.
        /// </summary>
        public AbstractAction GetAnimateTextLabelDigitAction(long value, float duration)
        {
            var text = Text;
            long current;
            if (!long.TryParse(text.Replace(",", string.Empty), NumberStyles.AllowLeadingSign, CultureInfo.InvariantCulture, out current) ||
                current == value)
            {
                return null;
            }
            var format = text.Contains(",") ? "N0" : "D";
            var action = new InterpolateAction<long>().WithParameters(duration, current, value,
                (from, to, amount) => from + (long)System.Math.Round((to - from) * (double)amount));
            action.ValueChange += number => Text = number.ToString(format, CultureInfo.InvariantCulture);
            return action;
        }

        /// <summary>
        /// Counts the number shown to the value over the duration (ms), on the object's frame pulse.
        /// </summary>
        public void AnimateDigitValue(long value, float duration)
        {
            var action = GetAnimateTextLabelDigitAction(value, duration);
            if (action != null)
            {
                new ActionActivator(FramePulse, action).Start();
            }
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
