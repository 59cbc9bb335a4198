/*
 * Differs from the start state only by first showing the recovery label. It then waits for the
 * card flight, reveals the flipped card and hands control to DosGameState.
 */
#region

using System.Threading.Tasks;

#endregion

namespace BrivaRix.Common.Stages.DOS.DosStates
{
    public class DosRecoveryState : DosCollectableState
    {
        public override async Task Handle(IDosContext dosContext)
        {
            dosContext.DosScreen.ShowRecoveryLabel();
            await dosContext.DosScreen.WaitCardFlight();
            dosContext.DosScreen.CardVisible(true, "flippedCard");
            dosContext.DosState = new DosGameState();
        }
    }
}
