using System.Collections.Generic;

namespace Evtero.Actions
{
    /// <summary>
    /// A chained sequence: each action begins in the step in which the one before it finishes and
    /// gets the rest of that step, so zero-length actions cost no frame.
    /// </summary>
    public class SeriesAction : SequenceAction
    {
        public SeriesAction(params AbstractIntervalAction[] actions)
            : this((IList<AbstractIntervalAction>)actions)
        {
        }

        public SeriesAction(IList<AbstractIntervalAction> actions)
            : base(actions, true)
        {
        }
    }
}
