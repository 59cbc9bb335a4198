/*
 * An abstract scene object that shows text in a named font, leaving subclasses to decide where the
 * text is kept. Text is also registered in the property map, so scene files can set it by name.
 */
using Evtero.Content;

namespace Evtero.Scene
{
    /// <summary>
    /// A scene object that shows text in a font.
    /// </summary>
    public abstract class BaseTextLabel : SceneObject
    {
        protected BaseTextLabel()
        {
        }

        protected BaseTextLabel(Game game, IContentManager contentManager, string fontName)
            : base(game, contentManager)
        {
            FontName = fontName;
        }

        public string FontName { get; set; }

        public abstract string Text { get; set; }

        protected override void RegisterProperties(PropertyMap propertyMap)
        {
            base.RegisterProperties(propertyMap);
            // Registered on BaseTextLabel, the setter goes through the abstract Text, so each
            // subclass's own storage receives values set by name.
            propertyMap.Register<BaseTextLabel, string>("Text", (o, v) => o.Text = v, o => o.Text);
        }
    }
}
