using Evtero.Content;

namespace Evtero.Scene
{
    /// <summary>
    /// A line of text in a TrueType font, rasterized into a glyph map.
    /// </summary>
    public class TTFSceneObject : TextSceneObject
    {
        private const string Ellipsis = "...";

        public TTFSceneObject(Game game, IContentManager contentManager)
            : base(game, contentManager)
        {
        }

        /// <summary>
        /// Shows the text, cut and ended with "..." when it is wider than the model; the whole
        /// text while no font is loaded.
        /// </summary>
        public void SetTrimmedText(string text)
        {
            text = text ?? string.Empty;
            var glyphMap = TextLineRenderer.GlyphMap;
            int width = Model.Size.Width;
            if (glyphMap == null || width <= 0 || glyphMap.LayoutLine(text)[text.Length] <= width)
            {
                Text = text;
                return;
            }
            int length = text.Length;
            while (length > 0 && glyphMap.LayoutLine(text.Substring(0, length) + Ellipsis)[length + Ellipsis.Length] > width)
            {
                length--;
            }
            Text = text.Substring(0, length) + Ellipsis;
        }
    }
}
