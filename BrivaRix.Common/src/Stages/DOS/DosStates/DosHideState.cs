/*
 * Tears down the DOS table after an outcome. The HideState passed to the constructor picks which
 * result panel to hide. The table is then hidden and awaited before the context moves to
 * DosCompleteState.
 */
#region

using System.Threading.Tasks;
using BrivaRix.Common.Stages.DOS.Enums;

#endregion

namespace BrivaRix.Common.Stages.DOS.DosStates
{
    public class DosHideState : IDosState
    {
        #region Private fields

        private readonly HideState _state;

        #endregion

        public DosHideState(HideState state)
        {
            _state = state;
        }

        public async Task Handle(IDosContext dosContext)
        {
            await Hide(dosContext);
            dosContext.DosState = new DosCompleteState();
        }

        private async Task Hide(IDosContext dosContext)
        {
            // A HideState value not listed here hides no panel, but the table is still hidden.
            switch (_state)
            {
                case HideState.HideXp:
                    dosContext.DosScreen.HideLoseXp();
                    break;
                case HideState.HideCoins:
                    dosContext.DosScreen.HideLoseCoins();
                    break;
                case HideState.HideUndo:
                    dosContext.DosScreen.HideLoseUndo();
                    break;
                case HideState.HideBuyBack:
                    dosContext.DosScreen.HideLoseBuyBack();
                    break;
                case HideState.HideWin:
                    dosContext.DosScreen.HideWin();
                    break;
            }
            // The flag is true only when TrsPoints is positive: 0 gives false and 5 gives true.
            dosContext.DosScreen.HideTable(dosContext.DosDataProvider.TrsPoints > 0);
            // Waiting here keeps the completion state from running while the table is still being
            // hidden.
            await dosContext.DosScreen.WaitHideTable();
        }
    }
}
