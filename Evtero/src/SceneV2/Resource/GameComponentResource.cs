using System.Collections.Generic;

namespace Evtero.SceneV2.Resource
{
    /// <summary>
    /// One component of a scene file: its type name and its property values. Compound values
    /// (positions, sizes, areas, colours) are nested dictionaries keyed "x", "y", "w", "h" or
    /// "r", "g", "b", "a".
    /// </summary>
    public class GameComponentResource
    {
        public GameComponentResource()
        {
            Properties = new Dictionary<string, object>();
        }

        /// <summary>
        /// The key the component stands under in its scene resource.
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Class name of the component (short or full).
        /// </summary>
        public string Type { get; set; }

        public Dictionary<string, object> Properties { get; set; }

        /// <summary>
        /// The "Id" property, or null when the component has none.
        /// </summary>
        public string Id
        {
            get
            {
                object id;
                return Properties != null && Properties.TryGetValue("Id", out id) && id != null ? id.ToString() : null;
            }
        }
    }
}
