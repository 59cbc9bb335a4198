/*
 * A concrete button that takes all of its behavior unchanged from AbstractButton.
 */
using Evtero.Content;

namespace Evtero.SceneV2.Widgets
{
    public class Button : AbstractButton
    {
        public Button(Game game, IContentManager contentManager)
            : base(game, contentManager)
        {
        }
    }
}
