/*
 * Opening step of a game: waits for the card flight to finish, makes the flipped card visible and
 * queues DosGameState for the first bet.
 */
#region

using System.Threading.Tasks;

#endregion

namespace BrivaRix.Common.Stages.DOS.DosStates
{
    public class DosStartState : DosCollectableState
    {
        public override async Task Handle(IDosContext dosContext)
        {
            await dosContext.DosScreen.WaitCardFlight();
            dosContext.DosScreen.CardVisible(true, "flippedCard");
            dosContext.DosState = new DosGameState();
        }
    }
}
