using System.Collections.Generic;

namespace Evtero.SceneV2.Resource
{
    /// <summary>
    /// A loaded scene file: every object of the scene by key; the tree is given by each
    /// object's children.
    /// </summary>
    public class SceneResource
    {
        public SceneResource()
        {
            Objects = new Dictionary<string, GameComponentResource>();
        }

        public string AssetName { get; set; }

        public Dictionary<string, GameComponentResource> Objects { get; private set; }

        public void Add(GameComponentResource resource)
        {
            Objects[resource.Name] = resource;
        }

        /// <summary>
        /// The object under the given key, or null.
        /// </summary>
        public SceneObjectResource Get(string key)
        {
            GameComponentResource resource;
            Objects.TryGetValue(key, out resource);
            return resource as SceneObjectResource;
        }

        /// <summary>
        /// The object whose key or, failing that, whose Id is the given name; null when none is.
        /// </summary>
        public SceneObjectResource Find(string name)
        {
            var byKey = Get(name);
            if (byKey != null)
            {
                return byKey;
            }
            foreach (var resource in Objects.Values)
            {
                var sceneObject = resource as SceneObjectResource;
                if (sceneObject != null && sceneObject.Id == name)
                {
                    return sceneObject;
                }
            }
            return null;
        }
    }
}
