/*
 * Terminal state of the DOS state machine: handling it does nothing and completes at once.
 */
#region

using System.Threading.Tasks;

#endregion

namespace BrivaRix.Common.Stages.DOS.DosStates
{
    public class DOSExitState : IDosState
    {
        public async Task Handle(IDosContext dosContext)
        {
            await AsyncEvent.Completed();
        }
    }
}
