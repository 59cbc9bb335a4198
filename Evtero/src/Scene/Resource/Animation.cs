using System.Collections.Generic;
using Evtero.SceneV2.Resource;

namespace Evtero.Scene.Resource
{
    /// <summary>
    /// One named animation of a tween file, as its provider reads it; ActionBuilder turns it into
    /// an action for a scene object.
    /// </summary>
    public class Animation
    {
        public Animation()
        {
            Tracks = new List<ActionResource>();
        }

        public string Name { get; set; }

        /// <summary>
        /// What the animation does, track by track; the tracks run together.
        /// </summary>
        public List<ActionResource> Tracks { get; private set; }
    }
}
