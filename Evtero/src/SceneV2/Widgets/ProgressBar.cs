using Evtero.Content;

namespace Evtero.SceneV2.Widgets
{
    /// <summary>
    /// The progress bar of the second scene format; it draws as the first one does.
    /// </summary>
    public class ProgressBar : Scene.Widgets.ProgressBar
    {
        public ProgressBar(Game game, IContentManager contentManager)
            : base(game, contentManager)
        {
        }
    }
}
