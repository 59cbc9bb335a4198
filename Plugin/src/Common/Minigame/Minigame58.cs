/*
 * Runs a multi-round pick game where each round's server values mark cells as win amounts,
 * negative special wins or zero losses, and closing in the round before last counts as a win.
 * ConvertResponceToMessage and CreateRestoreMessages both build messages through GetRoundMessages.
 * That method shows the pick, reveals the round's values unless it is the round before last, and
 * then moves to the next round or, once the bonus is closed, to the finish message. Restore
 * rebuilds the running total from each level's saved icon or saved values and replays only the
 * last level. GetState maps each value to a display state, with dim variants for the unpicked
 * reveal.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Slots.Common.Plugin;
using Slots.Common.Plugin.Model;
using MinigameEngine.Core;
using MinigameEngine.Core.Messaging;
using MinigameEngine.Infrastructure;
using MinigameEngine.Infrastructure.Messaging;
using Plugin.MiniGame;

namespace Plugin.Common.Minigame
{
    /// <summary>
    /// Crack Nuts minigame
    /// </summary>
    public class MiniGame58 : MiniGamePluginV3
    {
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="gameService">Service for getting/setting game-specific data</param>
        /// <param name="startParams">Start Params</param>
        public MiniGame58(GameService gameService, StartParams startParams) : base(1, 58, gameService, startParams)
        {
        }

        /// <summary>
        /// Create Restore Messages
        /// </summary>
        /// <returns></returns>
        protected override INextRoundMessage CreateRestoreMessages(BonusLevelResponse bonusMessage)
        {
            // One icon is saved per level played, so the count also serves as the round index to
            // resume at.
            int picks = bonusMessage.icons != null ? bonusMessage.icons.Count : 0;
            var initMessage = new RoundMessage();

            if (bonusMessage.icons != null && bonusMessage.icons.Any())
            {
                int totalWin = 0;
                int lastMessageValue = 0;
                List<int> lastMessageValues = new List<int>();

                for (int i = 0; i < bonusMessage.icons.Count; i++)
                {
                    // Parsed for every level, but only the last level's list is passed on to the
                    // replay.
                    lastMessageValues = GetRestoredValues(bonusMessage.savedDataByLevels, i);

                    lastMessageValue = bonusMessage.icons[i];
                    // A positive icon is the amount won on that level; otherwise the level's
                    // positive saved values are added, e.g. saved values {4, 0, 6} add 10.
                    if (lastMessageValue > 0)
                    {
                        totalWin += lastMessageValue;
                    }
                    else
                    {
                        totalWin += lastMessageValues.Where(x => x > 0).Sum();
                    }


                    // The start message shows the total before the last level, since the replayed
                    // last level brings its own total.
                    if (i < bonusMessage.icons.Count - 1)
                    {
                        initMessage.TotalWin = totalWin;
                    }
                }

                // userChoices holds a selection per level; the last one is the cell to replay.
                var lastValue = (int)bonusMessage.userChoices[bonusMessage.icons.Count - 1];
                RestoreMessages.AddRange(GetRoundMessages(totalWin, lastMessageValue, lastValue, lastMessageValues, picks, null));
            }
            return new NextRoundMessage(picks, initMessage);
        }

        /// <summary>
        /// responseConverter
        /// </summary>
        protected override IEnumerable<IMessageCore> ConvertResponceToMessage(BonusLevelResponse response, int localSelection)
        {
            int totalWin = (int)response.amount;
            int selected = (int)response.levelAmount;
            return GetRoundMessages(totalWin, selected, response.userSelection, response.values, MiniGameEngine.CurrentRoundIndex, response);
        }

        /// <summary>
        /// Get FinishMessage
        /// </summary>
        protected override IRoundMessage GetFinishMessage(BonusLevelResponse response, string formula = null)
        {
            // Only finish type 2 gets a formula from BonusHelper, built from the total win, total
            // bet and level amount; any other type passes null to the base.
            string resFormula = response.bonusFinishType == 2 ? BonusHelper.GetFinishFormula(response.totalWin, response.totalbet, (int) response.levelAmount) : null;
            return base.GetFinishMessage(response, resFormula);
        }

        /// <summary>
        /// Get Round Messages
        /// </summary>
        private IEnumerable<IMessageCore> GetRoundMessages(int totalWin, int selected, int selectedIndex, List<int> values, int roundIndex, BonusLevelResponse response)
        {
            var message = GetRoundMessage(totalWin, 0, selected, selectedIndex);
            message.AllValues = values.Cast<object>();
            message.SetValue("State", GetState(selected, false));

            yield return message;

            // Every round except the one before last gets the reveal; in that round only the pick
            // is shown.
            if (roundIndex != MiniGameEngine.LastRoundIndex - 1)
            {
                // A zero selection is a loss and skips the win reveal of the other non-zero cells.
                if (selected != 0)
                {
                    var roundMessage = new RoundMessage(MessageResult.Win)
                    {
                        TotalWin = totalWin
                    };

                    var indexes = new List<int>();

                    var selectedValues = new List<int>();

                    for (int i = 0; i < values.Count; i++)
                    {
                        var val = values[i];
                        if (val != 0)
                        {
                            // Indexes and states stay aligned: values {0,5,-3} give Indexes {1,2}
                            // and States {win_txt, win_all}.
                            indexes.Add(i);
                            selectedValues.Add(val);
                        }
                    }

                    roundMessage.SetValue("Indexes", indexes);

                    roundMessage.States = selectedValues.Select(x => GetState(x, false));

                    yield return roundMessage;
                }

                yield return GetLastRoundMessage(values);
            }

            int nextRoundIndex = roundIndex + 1;
            IRoundMessage nextMessage = new RoundMessage { TotalWin = totalWin };
            // Read when the iterator reaches this point, so the bonus state at enumeration time
            // decides between finishing and moving on.
            if (BonusGameState == ValvoRix.Infrastructure.BonusState.Closed)
            {
                nextRoundIndex = MiniGameEngine.LastRoundIndex;
                nextMessage = GetFinishMessage(response);
                // Closing while in the round before last is a win; closing from any other round is
                // a loss.
                nextMessage.SetValue("WinType", roundIndex == MiniGameEngine.LastRoundIndex - 1 ? "win" : "lose");
            }
            else
            {
                // Emitted only when play continues, ahead of the round change.
                yield return new RoundMessage(MessageResult.Next);
            }
            yield return new NextRoundMessage(nextRoundIndex, nextMessage);
        }

        private IRoundMessage GetLastRoundMessage(IEnumerable<int> values)
        {
            return new RoundMessage(MessageResult.LastRoundWithoutUser)
            {
                States = values.Select(x => GetState(x, true))
            };
        }

        private string GetState(int value, bool isDim)
        {
            string winAll = "win_all";
            string winTxt = "win_txt";
            string lose = "lose";
            if (isDim)
            {
                winAll = "dim_win";
                winTxt = "dim_text";
                lose = "dim_lose";
            }

            // For example, 5 maps to win_txt or dim_text, -3 to win_all or dim_win, and 0 to lose
            // or dim_lose.
            if (value != 0)
            {
                if (value > 0)
                {
                    return winTxt;
                }

                return winAll;
            }

            return lose;
        }

        /// <summary>
        /// Need for restore. Values is stored in infinite array, we need to convert it
        /// </summary>
        /// <param name="array">savedDataByLevels</param>
        /// <param name="index">Items index</param>
        /// <returns>Items saved values</returns>
        private List<int> GetRestoredValues(object array, int index)
        {
            // Both the outer object and its entry at index must be IList, and each item must be a
            // boxed int, since Cast<int> unboxes without numeric conversion.
            return (((array as IList)[index] as IList).Cast<int>()).ToList();
        }
    }
}
