using System.Collections.Generic;

namespace Evtero.Scene.Resource
{
    /// <summary>
    /// A scene file of the first scene format: a tree of object descriptions under one root,
    /// built by Evtero.Scene.SceneBuilder.
    /// </summary>
    public class SceneResource
    {
        public SceneResource()
        {
            Objects = new List<ObjectResource>();
        }

        /// <summary>
        /// The name the scene was loaded under; the built root takes it as its id.
        /// </summary>
        public string AssetName { get; set; }

        /// <summary>
        /// The objects directly under the root.
        /// </summary>
        public List<ObjectResource> Objects { get; private set; }
    }
}
