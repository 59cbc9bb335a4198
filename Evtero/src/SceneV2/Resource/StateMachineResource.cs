using System.Collections.Generic;

namespace Evtero.SceneV2.Resource
{
    /// <summary>
    /// A scene object's state machine: its states and the one it starts in.
    /// </summary>
    public class StateMachineResource
    {
        public StateMachineResource()
        {
            States = new List<StateResource>();
        }

        public string InitialState { get; set; }

        public List<StateResource> States { get; set; }
    }
}
