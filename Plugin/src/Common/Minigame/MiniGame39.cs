/*
 * Runs a three-pick game over three cats, where each pick's value decides which cat changes state.
 * Zero-value picks advance _catIndex from the left and mark that cat win. Positive picks mark the
 * cat at _catMaxIndex lose and count down from the right. The overridden GetRoundMessage keeps
 * these indexes and the running total of positive values, so live picks and restore replays both
 * go through it to build that state. When the bonus closes, an extra message may point at a
 * remaining cat, then a reveal of all values and a finish at round 2 report whether any positive
 * pick occurred.
 */
using System.Collections.Generic;
using System.Linq;
using Slots.Common.Plugin;
using MinigameEngine.Core.Messaging;
using MinigameEngine.Infrastructure.Messaging;
using Evtero;
using Plugin.MiniGame;
using Slots.Common.Plugin.Model;
using ValvoRix.Infrastructure;
using ValvoRix.Infrastructure.Helpers;

namespace Plugin.Common.Minigame
{
    public class MiniGame39 : MiniGamePluginV3
    {
        private const string LoseCatState = "lose";
        private const string WinCatState = "win";

        private int _picks;
        private int _catIndex;
        private int _catMaxIndex;
        private long _startIncrementValue;

        public MiniGame39(GameService gameService, StartParams startParams) :
            base(1, 39, gameService, startParams)
        {
            _catMaxIndex = 2;
            _catIndex = 0;
        }

        protected override void InitializeStartMessage(IRoundMessage message, BonusLevelResponse bonusMessage)
        {
            // Sets both the message and the shared _picks counter to 3. Restore calls this too,
            // which resets the counter before replaying.
            message.Picks = _picks = 3;
            message.SetValue("CatValues", bonusMessage.values);
            message.SetValue("CatIndexes", new[] { 0, 1, 2 });
        }

        protected override INextRoundMessage CreateRestoreMessages(BonusLevelResponse bonusMessage)
        {
            RoundMessage message = new RoundMessage();
            InitializeStartMessage(message, bonusMessage);

            IList<int> selectedIndexes = bonusMessage.GetAdditionalValueList<int>("RESTORE_CHOISES");
            IList<int> selectedValues = bonusMessage.GetAdditionalValueList<int>("RESTORE_ICONS");
            // Starts at levelAmount minus all stored values, so the loop's running sum ends at
            // levelAmount. The override below still replaces each message's TotalWin with its own
            // total.
            int selectedTotalSum = (int)bonusMessage.levelAmount - selectedValues.Sum();

            for (int i = 0; i < selectedIndexes.Count; i++)
            {
                int selectedIndex = selectedIndexes[i];
                int selectedValue = selectedValues[i];

                selectedTotalSum += selectedValue;
                // Replaying through the override rebuilds _catIndex, _catMaxIndex and
                // _startIncrementValue in the order the picks were made.
                IRoundMessage roundMessage = GetRoundMessage(selectedTotalSum, --_picks, selectedValue, selectedIndex);
                roundMessage.SetPicksManually = true;
                RestoreMessages.Add(roundMessage);
            }

            return new NextRoundMessage(1, message);
        }

        protected override IEnumerable<IMessageCore> ConvertResponceToMessage(BonusLevelResponse response, int localSelection)
        {
            int totalWin = (int)response.amount;
            int selectedValue = (int)response.levelAmount;

            // The totalWin passed here is overwritten inside the override by the running positive
            // total. Only the closing messages below use response.amount directly.
            yield return GetRoundMessage(totalWin, --_picks, selectedValue, response.userSelection);

            if (BonusGameState == BonusState.Closed)
            {
                // _catMaxIndex starts at 2 and drops once per positive pick, so this holds unless
                // all three picks were positive. The extra message then names the cat at that
                // index.
                if (_catMaxIndex >= 0)
                {
                    RoundMessage memu = new RoundMessage(MessageResult.Win)
                    {
                        TotalWin = totalWin
                    };

                    SetCatIndex(memu, _catMaxIndex);
                    SetDefaultStarPosition(memu);
                    yield return memu;
                }

                var lastRoundMessage = new RoundMessage(MessageResult.RoundWinFinish)
                {
                    TotalWin = totalWin
                };

                // The reveal takes every icon value from zIcons, giving one state per value.
                SetFinishAnimationValues(lastRoundMessage, response.zIcons.OfType<Icon>().Select(x => x.value).ToList());
                yield return lastRoundMessage;

                IRoundMessage finishMessage = GetFinishMessage(response);
                // The result is win only when _catMaxIndex is still 2, that is, when no pick had a
                // positive value.
                SetWinCat(finishMessage, _catMaxIndex == 2);

                yield return new NextRoundMessage(2, finishMessage);
            }
        }

        protected override IRoundMessage GetRoundMessage(int totalWin, int picks, int selectedValue, int selectionIndex)
        {
            IRoundMessage message = base.GetRoundMessage(totalWin, picks, selectedValue, selectionIndex);

            // Example with pick values 0, 50, 0: the first marks cat 0 win (_catIndex becomes 1).
            // The 50 marks cat 2 lose (_catMaxIndex becomes 1, total 50). The last marks cat 1 win
            // and cat 0 lose, and the total stays 50.
            if (message.SelectedValue > 0)
            {
                // Post-decrement: the current index is marked, and the next positive pick targets
                // the cat to its left.
                SetLoseState(message, _catMaxIndex--);
                message.Result = MessageResult.RoundWin;

                _startIncrementValue += message.SelectedValue;
            }
            else
            {
                SetWinState(message, _catIndex++);
                message.Result = MessageResult.RoundBonus;
            }

            // Replaces the base total with the accumulated positive values, so zero-value picks
            // leave it unchanged.
            message.TotalWin = _startIncrementValue;

            SetDefaultStarPosition(message);

            return message;
        }

        private void SetCatIndex(IRoundMessage message, int index)
        {
            message.SetValue("CatIndex", index);
        }

        private void SetDefaultStarPosition(IRoundMessage message)
        {
            message.SetValue("DefaultStarPosition", new Vector2D(-100, -100));
        }

        private void SetFinishAnimationValues(IRoundMessage message, List<int> values)
        {
            // Zero values become win_dim and all others lose_dim, the same zero/positive split
            // used for each pick.
            var states = values.Select(x => x == 0 ? "win_dim" : "lose_dim");
            message.OtherValues = values.Cast<object>();
            message.SetValue("States", states);
        }

        private void SetWinCat(IRoundMessage message, bool maxWin)
        {
            message.SetValue("WinAllCats", maxWin ? WinCatState : LoseCatState);
        }

        private void SetWinState(IRoundMessage message, int winIndex)
        {
            List<int> indexList = new List<int>();
            List<string> states = new List<string>();

            indexList.Add(winIndex);
            states.Add(WinCatState);

            // Alongside the newly won cat, the cat one to its left is reported as lose. Cat 0 has
            // no such neighbour.
            if (winIndex > 0)
            {
                indexList.Add(winIndex - 1);
                states.Add(LoseCatState);
            }

            SetCatStates(message, indexList, states);
            SetCatIndex(message, winIndex);
        }

        private void SetLoseState(IRoundMessage message, int loseIndex)
        {
            // Passes a single index and state instead of lists. SetCatStates takes object, so
            // either shape reaches CatIndexes and CatStates.
            SetCatStates(message, loseIndex, "lose");
        }

        private void SetCatStates(IRoundMessage message, object indexList, object states)
        {
            message.SetValue("CatIndexes", indexList);
            message.SetValue("CatStates", states);
        }
    }
}
