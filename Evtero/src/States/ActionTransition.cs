namespace Evtero.States
{
    /// <summary>
    /// The key of a transition started by a named action of a sender (see ActionTransitionComparer).
    /// </summary>
    public class ActionTransition
    {
        public ActionTransition(object sender, string actionName)
        {
            Sender = sender;
            ActionName = actionName;
        }

        public object Sender { get; private set; }

        public string ActionName { get; private set; }
    }
}
