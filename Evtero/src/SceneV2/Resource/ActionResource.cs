using System.Collections.Generic;

namespace Evtero.SceneV2.Resource
{
    /// <summary>
    /// One action of an actions file: its kind ("Sequence", "Parallel", "Repeat", "Wait",
    /// "MoveTo", "MoveBy", "ScaleTo", "RotateTo", "FadeTo", "ColorTo", "Show", "Hide"), its
    /// parameters and, for the composite kinds, the actions it holds.
    /// </summary>
    public class ActionResource
    {
        public ActionResource()
        {
            Properties = new Dictionary<string, object>();
            Children = new List<ActionResource>();
        }

        public string Type { get; set; }

        public Dictionary<string, object> Properties { get; set; }

        public List<ActionResource> Children { get; set; }
    }
}
