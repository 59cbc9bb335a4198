/*
 * Multiline text label that shares one reflection-built property map across all instances and,
 * when graphics content loads, fetches its glyph map by font name before the base label loads the
 * rest.
 */
using Evtero.Graphics;
using Evtero.Scene;
using Evtero.Content;

namespace Evtero.Scene
{
    public class MultilineTextSceneObject : MultilineTextLabel
    {
        private static readonly PropertyMap _propertyMap = ReflectComponent.CreatePropertyMap<MultilineTextSceneObject>();

        protected override PropertyMap GetPropertyMap()
        {
            return _propertyMap;
        }

        public MultilineTextSceneObject()
        { }

        public MultilineTextSceneObject(Game game, IContentManager manager, string fontName) : base(game, manager, fontName) { }

        protected override void LoadComponentGfxContent()
        {
            // A null or empty font name skips the load and leaves the renderer's current glyph map
            // in place.
            if (!string.IsNullOrEmpty(FontName))
            {
                TextRenderer.GlyphMap = ContentManager.Load<GlyphMap>(FontName);
            }
            base.LoadComponentGfxContent();
        }
    }
}
