/*
 * Loads scene resources and builds scene objects from them, returning null instead of failing when
 * the content manager, the scene builder or the resource is null.
 */
using Evtero;
using Evtero.Content;
using Evtero.Scene;
using Evtero.SceneV2;
using Evtero.SceneV2.Resource;

namespace Plugin.Common.Slot {
    class SceneGenerator {
        private SceneBuilder _sceneBuilder;
        private IContentManager _contentManager;

        public SceneGenerator(SceneBuilder sceneBuilder,IContentManager cm) {
            _sceneBuilder = sceneBuilder;
            _contentManager = cm;
        }

        public SceneResource GetResource(string resourceName) {
            if (_contentManager == null) {
                return null;
            }
            
            return _contentManager.Load<SceneResource>(resourceName);
        }

        /// <summary>
        /// Builds the object with id objectName, root by default, from the named resource. A null
        /// resource from GetResource passes through as null.
        /// </summary>
        public SceneObject GetSceneObject(string resourceName, string objectName = "root") {
            return GetSceneObject(GetResource(resourceName), objectName);
        }

        public SceneObject GetSceneObject(SceneResource resource, string objectName = "root") {
            if (resource == null) {
                return null;
            }
            
            return _sceneBuilder == null ? null : _sceneBuilder.BuildSceneObject<SceneObject>(objectName, resource);
        }

    }
}
