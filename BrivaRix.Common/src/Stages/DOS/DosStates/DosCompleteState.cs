/*
 * Finishes the DOS session by calling CompleteDos, then points the context at the exit state so
 * the flow ends on the next step.
 */
#region

using System.Threading.Tasks;

#endregion

namespace BrivaRix.Common.Stages.DOS.DosStates
{
    public class DosCompleteState : IDosState
    {
        public async Task Handle(IDosContext dosContext)
        {
            dosContext.CompleteDos();
            dosContext.DosState = new DOSExitState();

            await AsyncEvent.Completed();
        }
    }
}
