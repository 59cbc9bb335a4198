/*
 * Keeps its own MultilineTextRenderer and passes Text straight to it, which lays the lines out
 * again; the glyph map named by FontName is loaded with graphics content, and drawing hands the
 * model to the renderer.
 */
using Evtero.Content;
using Evtero.Scene;

namespace Evtero.Graphics
{
	/// <summary>
	/// A scene object showing text of several lines in a bitmap font (FontName, loaded with the
	/// object's graphics).
	/// </summary>
	public class MultilineTextLabel : SceneObject
	{
		private readonly MultilineTextRenderer _textRenderer = new MultilineTextRenderer();

		public MultilineTextLabel()
		{
		}

		public MultilineTextLabel(Game game, IContentManager contentManager, string fontName)
			: base(game, contentManager)
		{
			FontName = fontName;
		}

		public string FontName { get; set; }

		public MultilineTextRenderer TextRenderer
		{
			get { return _textRenderer; }
		}

		public string Text
		{
			get { return _textRenderer.Text; }
			set { _textRenderer.Text = value; }
		}

		protected override void LoadComponentGfxContent()
		{
			base.LoadComponentGfxContent();
			// Loads once, and only with a font name and a content manager; without a map the
			// renderer draws nothing and returns false.
			if (_textRenderer.GlyphMap == null && !string.IsNullOrEmpty(FontName) && ContentManager != null)
			{
				_textRenderer.GlyphMap = ContentManager.Load<GlyphMap>(FontName);
			}
		}

		protected override bool DrawSelf(GameTime time, SpriteBatchManager manager)
		{
			return _textRenderer.Draw(Model, manager);
		}
	}
}
