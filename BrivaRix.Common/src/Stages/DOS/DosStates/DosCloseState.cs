/*
 * Sends the close request through the shared collect path, then moves the context straight to the
 * exit state, bypassing DosCompleteState.
 */
#region

using System.Threading.Tasks;

#endregion

namespace BrivaRix.Common.Stages.DOS.DosStates
{
    public class DosCloseState : DosCollectableState
    {
        public override async Task Handle(IDosContext dosContext)
        {
            await Close(dosContext);
            dosContext.DosState = new DOSExitState();
        }
    }
}
