using System.Collections.Generic;

namespace Evtero.SceneV2.Resource
{
    /// <summary>
    /// Named actions of one scene object (an ".anim" file).
    /// </summary>
    public class ActionsResource
    {
        public ActionsResource()
        {
            Actions = new Dictionary<string, ActionResource>();
        }

        public Dictionary<string, ActionResource> Actions { get; private set; }
    }
}
