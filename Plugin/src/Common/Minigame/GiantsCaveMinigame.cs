/*
 * Turns bonus responses into round messages for a pick game of three rounds, tracking the
 * zero-based round index and the items picked in the current round. Each response is sorted into
 * win, lose or big win by comparing the user's pick with the last entry of values, which is taken
 * as the hand's pick. Win messages list the items not yet picked, lose messages list the items to
 * dim, and a big win reuses the win message with a free-spins result. When the picks reach the
 * round's maximum, the index advances, the picked set is cleared, and a one-time handler sends
 * Start after the current round ends. Restore rebuilds the state from paired additional-value
 * lists.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ValvoRix.Infrastructure;
using ValvoRix.Infrastructure.Helpers;
using MinigameEngine.Core.Messaging;
using MinigameEngine.Infrastructure.Interface;
using MinigameEngine.Infrastructure.Messaging;
using Slots.Common.Plugin.Model;

namespace Plugin.Common.Minigame
{
    /// <summary>
    /// A three-round pick game against a hand pick. Picking the hand's item loses, except on the last
    /// allowed pick of the last round, which wins big.
    /// </summary>
    class GiantsCaveMinigame : ISubMinigame
    {
        private enum WinType
        {
            Win,
            BigWin,
            Lose
        }

        private const int LAST_ROUND_INDEX = 2;
        /// <summary>
        /// Maximum picks per round index 0, 1 and 2; this also sets how many items a round has for
        /// the not-selected list, and an index past 2 would throw.
        /// </summary>
        private static readonly int[] MAX_PICKS_IN_ROUNDS = new[] { 8, 6, 5 };

        private const string USER_SELECTION_KEY = "UserSelection";
        private const string HAND_SELECTION_KEY = "HandSelection";
        private const string USER_VALUE_KEY = "UserValue";
        private const string HAND_VALUE_KEY = "HandValue";
        private const string CURRENT_JACK_KEY = "CurrentJack";
        private const string OLD_JACK_KEY = "OldJack";
        private const string DIM_INDEXES_KEY = "DimIndexes";
        private const string DIM_VALUES_KEY = "DimValues";
        private const string SOUND_INDEX_KEY = "SoundIndex";
        private const string NOT_SELECTED_ITEMS_KEY = "NotSelectedItems";

        int _currentRoundIndex;
        /// <summary>
        /// Items picked in the current round; BreakSelection rejects repeats, and the set is
        /// emptied when a round advances.
        /// </summary>
        readonly HashSet<int> _selectedItems = new HashSet<int>();
        /// <summary>
        /// Called each time it is needed, so it gives whatever round the engine holds at that
        /// moment and may return null.
        /// </summary>
        readonly Func<IRound> _currentRound;

        public GiantsCaveMinigame(Func<IRound> currentRound)
        {
            _currentRound = currentRound;
        }

        #region Implementation of ISubMinigame

        public void InitializeStartMessage(IRoundMessage initMessage)
        {
        }

        public bool BreakSelection(int selection)
        {
            // True makes MiniGame100 drop the selection before base handling.
            return _selectedItems.Contains(selection);
        }

        public INextRoundMessage GetRestoreMessage(BonusLevelResponse bonusMessage, List<IMessageCore> restoreMessages,
                                                   System.Func<int, SelectionEventArgs> getSelectionArgs)
        {
            // bonusLevel is used as the zero-based round index; the returned round number is this
            // value plus one.
            _currentRoundIndex = bonusMessage.bonusLevel;
            // Read as flat pairs of (user pick, hand pick); both are added to the picked set.
            var userChoices = bonusMessage.GetAdditionalValueList<int>("USER_CHOISE_IN_NEW_LEWEL");
            _selectedItems.UnionWith(userChoices);
            var totalWin = bonusMessage.bonusWinSum;

            if (userChoices.Count > 0)
            {
                var restoreIcons = bonusMessage.GetAdditionalValueList<int>("RESTORE_ICONS");
                // Removes the user-value entries (even indexes) from the saved total to get the
                // total before these picks, e.g. a total of 100 with [10,4,20,7] gives a base of
                // 70, then amounts of 80 and 100.
                totalWin -= restoreIcons.Where((_, i) => i%2 == 0).Sum();
                // One list is shared by every rebuilt response; this works only because AddRange
                // enumerates each response before the next hand pick is added, so values.Last() is
                // always the current pair's hand pick.
                var values = new List<int>(restoreIcons.Count / 2);
                int levelsAmount = 0;
                // Steps through userChoices but indexes restoreIcons the same way, so both lists
                // must be even-length and equally long.
                for (int i = 0; i < userChoices.Count; i += 2)
                {
                    // The hand pick from this pair; FillUserAndHandParams uses values.Count to set
                    // the jack parity.
                    values.Add(userChoices[i + 1]);
                    levelsAmount += restoreIcons[i];
                    var gameRound = new BonusLevelResponse
                     {
                         userSelection = userChoices[i],
                         levelAmount = restoreIcons[i],
                         values = values,
                         icons = new List<int> { restoreIcons[i + 1] },
                         userChoices = new List<object>(0),
                         amount = totalWin + levelsAmount
                     };
                    // userChoices is left empty so that the picked set is not changed again and
                    // the max-pick check, which compares against a count of 0, does not advance
                    // the round during restore.
                    restoreMessages.AddRange(GetRoundMessages(gameRound, null));
                }
            }

            var round = new RoundMessage { TotalWin = (int)totalWin, Picks = 0 };
            // Carries every restored pick with index -1, so the client can show those items as
            // already taken.
            round.SelectionArgs = new SelectionEventArgs(_selectedItems, -1);
            return new NextRoundMessage(_currentRoundIndex + 1, round);
        }

        public IEnumerable<IMessageCore> GetRoundMessages(BonusLevelResponse response, SelectionEventArgs selectionArgs)
        {
            // userChoices holds every pick of the current round so far, and its count is compared
            // with the round maximum below.
            _selectedItems.UnionWith(response.userChoices.Cast<int>());
            var winType = GetWinType(response);
            switch (winType)
            {
                case WinType.Win:
                    yield return GetWinMessage(response);
                    break;
                case WinType.Lose:
                    yield return GetLoseMessage(response);
                    break;
                case WinType.BigWin:
                    var message = GetWinMessage(response);
                    message.Result = MessageResult.LoadFreeSpinsFromSession;
                    yield return message;
                    break;
            }

            // A closed bonus ends with ClearSelections and never moves to a next round.
            if (response.GetBonusState() == BonusState.Closed)
            {
                yield return new RoundMessage(MessageResult.ClearSelections);
                yield break;
            }

            // Equality means the next round begins exactly when the pick count reaches the
            // maximum.
            if (MAX_PICKS_IN_ROUNDS[_currentRoundIndex] == response.userChoices.Count)
            {
                yield return GetNextRoundMessage(response);
            }
        }

        private WinType GetWinType(BonusLevelResponse response)
        {
            // Any pick other than the hand's pick wins.
            if (response.userSelection != response.values.Last())
            {
                return WinType.Win;
            }

            // Matching the hand on round index 2 with at least 5 picks is a big win; matching it
            // anywhere else loses.
            if (_currentRoundIndex == LAST_ROUND_INDEX && response.userChoices.Count >= MAX_PICKS_IN_ROUNDS[_currentRoundIndex])
            {
                return WinType.BigWin;
            }

            return WinType.Lose;
        }

        private IMessageCore GetNextRoundMessage(BonusLevelResponse response)
        {
            var message = new RoundMessage { TotalWin = (int)response.amount };
            // Incremented before the message is built, so finishing round index 0 sets the index
            // to 1 and targets round number 2.
            ++_currentRoundIndex;
            _selectedItems.Clear();
            // The message disables its own start animation; Start is sent instead once the current
            // round has ended.
            SubscribeOnEndRoundEvent();
            return new NextRoundMessage(_currentRoundIndex + 1, message) { PlayStartAnimation = false };
        }

        private void SubscribeOnEndRoundEvent()
        {
            var round = _currentRound();
            if (round == null)
            {
                return;
            }

            // The handler removes itself after the first OnEnded, so each round advance sends
            // Start only once.
            Utils.SubscribeFireOnceEvent(a => round.OnEnded += a, a => round.OnEnded -= a, ProceedStartAnimation);
        }

        private void ProceedStartAnimation()
        {
            var round = _currentRound();
            if (round == null)
            {
                return;
            }
            round.ProceedMessage(new RoundMessage(MessageResult.Start));
        }

        private RoundMessage GetWinMessage(BonusLevelResponse response)
        {
            var message = new RoundMessage(MessageResult.RestoreSelection) { TotalWin = (int)response.amount };
            FillUserAndHandParams(message, response);
            // Items from 0 to the round maximum minus those picked, e.g. in round index 1 (6
            // items) with picks {0,3} this gives 1, 2, 4, 5.
            message.SetValue(NOT_SELECTED_ITEMS_KEY, Enumerable.Range(0, MAX_PICKS_IN_ROUNDS[_currentRoundIndex]).Except(_selectedItems));
            return message;
        }

        private RoundMessage GetLoseMessage(BonusLevelResponse response)
        {
            var message = new RoundMessage(MessageResult.Lose) { TotalWin = (int)response.amount };
            var dimIndexes = new List<int>();
            var dimValues = new List<int>();
            // Every board icon whose position the user never picked is dimmed, and its position
            // and value are sent as parallel lists.
            foreach (var icon in response.zIcons.Cast<Icon>().Where(icon => !response.userChoices.Contains(icon.position)))
            {
                dimIndexes.Add(icon.position);
                dimValues.Add(icon.value);
            }

            message.SetValue(DIM_INDEXES_KEY, dimIndexes);
            message.SetValue(DIM_VALUES_KEY, dimValues);

            FillUserAndHandParams(message, response);
            return message;
        }

        private void FillUserAndHandParams(RoundMessage message, BonusLevelResponse response)
        {
            var userSelection = response.userSelection;
            var handSelection = response.values.Last();
            var userValue = response.levelAmount;
            var handValue = response.icons.Last();
            var iconsCount = response.values.Count;
            message.SetValue(USER_SELECTION_KEY, userSelection);
            message.SetValue(HAND_SELECTION_KEY, handSelection);
            message.SetValue(USER_VALUE_KEY, userValue);
            message.SetValue(HAND_VALUE_KEY, handValue);
            // The jack follows the parity of the hand-pick count: 1 gives 1, 2 gives 0, 3 gives 1.
            // OldJack is an empty array for the first pick, otherwise the previous count's parity,
            // and SoundIndex is [0] for the first pick, otherwise [0,1].
            message.SetValue(CURRENT_JACK_KEY, iconsCount % 2);
            message.SetValue(OLD_JACK_KEY, iconsCount == 1 ? new object[] { } : (iconsCount - 1) % 2);
            message.SetValue(SOUND_INDEX_KEY, iconsCount == 1 ? new int[1] : new[] { 0, 1 });
        }

        public IMessageCore PrepareFinalMessage(IRoundMessage finishMessage)
        {
            return finishMessage;
        }

        #endregion
    }

}
