using Evtero.Content;

namespace Evtero.Scene
{
    /// <summary>
    /// Holds the objects drawn into a render target, and the coordinate system they are laid out
    /// in there.
    /// </summary>
    public class RenderTargetSceneObject : SceneObject
    {
        public RenderTargetSceneObject(Game game, IContentManager contentManager)
            : base(game, contentManager)
        {
        }

        public Rectangle CoordinateSystem { get; set; }
    }
}
