using System.Collections.Generic;

namespace Evtero.SceneV2.Resource
{
    /// <summary>
    /// One state of a state machine file: the action run on entering it (a name among the
    /// object's actions) and the events that leave it.
    /// </summary>
    public class StateResource
    {
        public StateResource()
        {
            Transitions = new List<TransitionResource>();
        }

        public string Id { get; set; }

        public string EnterAction { get; set; }

        public List<TransitionResource> Transitions { get; set; }
    }
}
