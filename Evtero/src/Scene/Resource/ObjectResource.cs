using System.Collections.Generic;

namespace Evtero.Scene.Resource
{
    /// <summary>
    /// One object of a scene file: its class name, id, property values (compound values as
    /// dictionaries keyed "x", "y", "w", "h" or "r", "g", "b", "a") and children.
    /// </summary>
    public class ObjectResource
    {
        public ObjectResource()
        {
            Properties = new Dictionary<string, object>();
            Children = new List<ObjectResource>();
        }

        public string Type { get; set; }

        public string Id { get; set; }

        public Dictionary<string, object> Properties { get; private set; }

        public List<ObjectResource> Children { get; private set; }
    }
}
