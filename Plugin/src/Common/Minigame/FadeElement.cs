/*
 * Wraps a single FadeSceneObject as an IFadeElement. DrawOrder and Fade read and write straight
 * through to it, SceneElement hands it out so it can be placed in a scene, and Dispose releases
 * it.
 */
using MinigameEngine.Infrastructure.Interface;
using Evtero;
using Evtero.Content;
using Evtero.Scene;
using Slots.Common.Utils;

namespace Plugin.Common.Minigame
{
    public class FadeElement : IFadeElement
    {
        readonly FadeSceneObject _fadeScene;

        public FadeElement(Game game, IContentManager manager)
        {
            // The scene object is created once and never replaced, so every property and Dispose
            // act on this same instance.
            _fadeScene = new FadeSceneObject(game, manager, 0);
        }

        public int DrawOrder
        {
            get
            {
                return _fadeScene.DrawOrder;
            }
            set
            {
                _fadeScene.DrawOrder = value;
            }
        }

        public float Fade
        {
            get
            {
                return _fadeScene.Fade;
            }
            set
            {
                _fadeScene.Fade = value;
            }
        }

        public SceneObject SceneElement
        {
            get { return _fadeScene; }
        }

        public void Dispose()
        {
            if (_fadeScene != null)
            {
                _fadeScene.Dispose();
            }
        }
    }
}
