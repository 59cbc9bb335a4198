namespace Evtero.SceneV2.Resource
{
    /// <summary>
    /// Leaves a state for Target when the posted event's name is Event.
    /// </summary>
    public class TransitionResource
    {
        public string Event { get; set; }

        public string Target { get; set; }
    }
}
