using Evtero.Content;
using Evtero.Graphics;

namespace Evtero.Scene
{
    /// <summary>
    /// Closes the hole of HoleTransitionEffectBeginSceneObject: drawing after it is no longer
    /// limited by the stencil.
    /// </summary>
    public class HoleTransitionEffectEndSceneObject : SceneObject
    {
        public HoleTransitionEffectEndSceneObject(Game game, IContentManager contentManager)
            : base(game, contentManager)
        {
        }

        protected override bool DrawSelf(GameTime time, SpriteBatchManager manager)
        {
            manager.PopStates();
            return true;
        }
    }
}
