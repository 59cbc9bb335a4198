/*
 * Declares a state with no behaviour beyond AbstractState, optionally created under a parent
 * state.
 */
namespace Evtero.States
{
    public class FinalState : AbstractState
    {
        public FinalState() : base()
        {
        }

        public FinalState(State parent) : base(parent)
        {
        }
    }
}
