/*
 * Shows the win label, waits for it to finish, continues the game, then sets the context's state
 * to a new DosGameState so the next handling resumes normal play.
 */
using System.Threading.Tasks;

namespace BrivaRix.Common.Stages.DOS.DosStates
{
    public class DosContinueState : IDosState
    {
        public async Task Handle(IDosContext dosContext)
        {
            dosContext.DosScreen.ShowWinLabel();
            await dosContext.DosScreen.WaitWinLabel();
            await dosContext.DosScreen.ContinueGame();

            dosContext.DosState = new DosGameState();
        }
    }
}
