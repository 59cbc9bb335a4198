/*
 * Chooses what follows a bet from the stored server response. A win on the last round leads to
 * DosWinState; any earlier win advances the round and continues. A loss selects a lose state by
 * the response's loseType string. The state only sets the next state and then completes without
 * waiting.
 */
#region

using System.Threading.Tasks;
using BrivaRix.Common.Stages.DOS.Enums;
using Slots.Common.Lobby.Model.DOS;

#endregion

namespace BrivaRix.Common.Stages.DOS.DosStates
{
    public class DosTransitionState : IDosState
    {
        #region Consts

        private const string COINS = "COINS";
        private const string DOUBLE_XP = "DOUBLE_XP";
        private const string UNDO = "UNDO";
        private const string BUY_BACK = "BUY_BACK";

        #endregion

        #region Private Fields

        private readonly DosBetResponse _betResponse;

        #endregion

        public DosTransitionState(DosBetResponse response)
        {
            _betResponse = response;
        }

        #region IDosState implementations

        public async Task Handle(IDosContext dosContext)
        {
            if (_betResponse.userWin)
            {
                // CurrentRound is compared as a zero-based index against the count. With 5 rounds,
                // a win at round 4 or later goes to the win state, while a win at round 2
                // advances.
                if (dosContext.DosDataProvider.CurrentRound >= dosContext.DosDataProvider.RoundsCount - 1)
                {
                    dosContext.DosState = new DosWinState();
                }
                else
                {
                    // The round is advanced before the continue state is queued, so that state
                    // sees the new round.
                    dosContext.ToNextRound();
                    dosContext.DosState = new DosContinueState();
                }
            }
            else
            {
                // An unrecognised loseType leaves DosState unchanged, so this branch does not move
                // the context to a new state.
                switch (_betResponse.loseOption.loseType)
                {
                    case COINS:
                        dosContext.DosState = new DosLoseCoinsState();
                        break;
                    case DOUBLE_XP:
                        dosContext.DosState = new DosLoseXpState();
                        break;
                    case UNDO:
                        dosContext.DosState = new DosUndoState();
                        break;
                    case BUY_BACK:
                        dosContext.DosState = new DosBuyBackState();
                        break;
                }
            }

            // An already completed task is awaited, so handling finishes synchronously.
            var completionSource = new TaskCompletionSource<bool>();
            completionSource.SetResult(true);
            await completionSource.Task;
        }

        #endregion
    }
}
