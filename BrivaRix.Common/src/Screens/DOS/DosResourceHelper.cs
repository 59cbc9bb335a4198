/*
 * Loads a scene resource through the content manager, builds it into a SceneObject named root with
 * the shared scene builder, and starts its state machine when it has one.
 */
namespace BrivaRix.Common.Screens.DOS
{
    using Evtero;
    using Evtero.Content;
    using Evtero.Scene;
    using Evtero.SceneV2;
    using Evtero.SceneV2.Resource;

    /// <summary>
    /// Wrapper to load DOS related resources easier
    /// </summary>
    internal class DosResourceHelper
    {
        private IContentManager _contentManager;
        private SceneBuilder _sceneBuilder;

        public DosResourceHelper(IContentManager contentManager, SceneBuilder sceneBuilder)
        {
            _contentManager = contentManager;
            _sceneBuilder = sceneBuilder;
        }

        public SceneObject LoadObject(string resourceName)
        {
            SceneResource resource = _contentManager.Load<SceneResource>(resourceName);
            SceneObject obj = _sceneBuilder.BuildSceneObject<SceneObject>(FastString.Make("root"), resource);

            // A null result, or an object without a state machine, is returned as built and not
            // started.
            if (obj != null && obj.StateMachine != null)
            {
                obj.StateMachine.Start();
            }

            return obj;
        }
    }

}
