using Evtero.Content;

namespace Evtero.Scene
{
    /// <summary>
    /// A group node of a first-format scene: an object without a class of its own that holds
    /// others.
    /// </summary>
    public class ComplexSceneObject : SceneObject
    {
        public ComplexSceneObject(Game game, IContentManager contentManager)
            : base(game, contentManager)
        {
        }
    }
}
