/*
 * Runs a pick game over 18 items that starts with three picks, turning server bonus responses into
 * round messages for the minigame engine. Each pick goes through GetCustomRoundMessage, which
 * spends one pick and, on a negative value, grants that many extra picks and advances the barrel
 * counter; any other value ends the pick as a terminal win. _picks, _barrelIndex and
 * _selectedItems persist across calls, and restore replays saved choices through the same path
 * after InitializeStartMessage resets the pick count. When the bonus closes, reaching all four
 * barrels selects the win ending with a staggered reveal of unpicked items.
 */
using System.Collections.Generic;
using System.Linq;
using ValvoRix.Infrastructure;
using BrivaRix.Common.Utils;
using MinigameEngine.Core.Messaging;
using MinigameEngine.Infrastructure.Messaging;
using Evtero;
using Evtero.Actions;
using Evtero.Scene;
using Newtonsoft.Json.Linq;
using Plugin.MiniGame;
using Slots.Common.Plugin;
using Slots.Common.Plugin.Model;

namespace Plugin.Common.Minigame
{
    public class MiniGame105 : MiniGamePluginV3
    {
        /// <summary>
        /// Number of items on the board and the bound of the final scan, so the icon list passed at
        /// the end must hold at least this many values.
        /// </summary>
        private const int MAX_PICKS = 18;

        private const int START_PICKS = 3;

        private const int BARREL_COUNT = 4;

        private const string WIN_TYPE = "WinType";

        private const string WIN_STATE = "win";

        private const string LOSE_STATE = "lose";

        private const string STATES_KEY = "States";

        private const string DIMMED_STATE = "dimmed";

        private const string BURREL_INDEX_KEY = "BurrelIndex";

        private const string WIN_PICKS_KEY = "WinPicks";

        private const string NOT_SELECTED_ITEMS_KEY = "NotSelectedItems";

        private const string NOT_SELECTED_TEXTS_KEY = "NotSelectedTexts";

        private const string SHOW_UNSELECTED_ITEMS_KEY = "ShowUnselectedItems";

        private const string OIL_DIMMED_STATE = "oil_dimmed";

        private const string PARTICLES_KEY = "Particles";

        /// <summary>
        /// Counts negative-value picks; each count is sent as that pick's BurrelIndex, and the
        /// ending is a win only when it equals BARREL_COUNT.
        /// </summary>
        private int _barrelIndex;

        /// <summary>
        /// Picks remaining, reset to START_PICKS by InitializeStartMessage, lowered by one per pick
        /// and raised by barrel picks.
        /// </summary>
        private int _picks;

        /// <summary>
        /// Board indexes already picked, used at the end to find the items that were never
        /// revealed.
        /// </summary>
        private readonly List<int> _selectedItems = new List<int>(MAX_PICKS);

        public MiniGame105(GameService gameService, StartParams startParams) : base(1, 105, gameService, startParams)
        {
        }

        protected override void InitializeStartMessage(IRoundMessage initMessage, BonusLevelResponse bonusMessage)
        {
            base.InitializeStartMessage(initMessage, bonusMessage);
            initMessage.Picks = MAX_PICKS;
            // Restore relies on this reset so that replayed picks recount from the starting three.
            _picks = START_PICKS;
        }

        protected override INextRoundMessage CreateRestoreMessages(BonusLevelResponse bonusMessage)
        {
            // Filled before the replay so the last round can exclude these indexes; icons are read
            // in choice order, so icons[i] is the value of the i-th saved choice.
            _selectedItems.AddRange(bonusMessage.userChoices.Cast<int>());
            var initMessage = new RoundMessage();
            InitializeStartMessage(initMessage, bonusMessage);
            var icons = bonusMessage.icons;
            var choices = bonusMessage.userChoices;
            var totalWin = 0;
            var playStartAnimation = true;
            var startIndex = 0;
            // With prior choices the start animation is skipped, startIndex becomes 1 instead of
            // 0, and an Available pick message is queued ahead of the replayed picks.
            if (choices.Count > 0)
            {
                playStartAnimation = false;
                startIndex = 1;
                var pickMessage = new RoundMessage(initMessage) {Result = UserChoice.Available};
                RestoreMessages.Add(pickMessage);
            }

            for (var i = 0; i < choices.Count; i++)
            {
                var choice = (int) choices[i];
                var value = icons[i];
                // Only positive values add to the running win; negative values are extra picks,
                // not money.
                if (value > 0)
                {
                    totalWin += value;
                }

                RestoreMessages.AddRange(GetCustomRoundMessage(totalWin, value, choice));
            }

            return new NextRoundMessage(startIndex, initMessage) {PlayStartAnimation = playStartAnimation};
        }

        protected override IEnumerable<IMessageCore> ConvertResponceToMessage(BonusLevelResponse response, int localSelection)
        {
            var totalWin = (int) response.amount;
            var selectedValue = (int) response.levelAmount;
            _selectedItems.Add(response.userSelection);
            foreach (var message in GetCustomRoundMessage(totalWin, selectedValue, response.userSelection))
            {
                yield return message;
            }

            // The closing messages come only after this pick's own messages and only once the
            // bonus is closed.
            if (BonusGameState == BonusState.Closed)
            {
                // For example, three barrels and then a positive pick that closes the bonus gives
                // the lose ending.
                var isWinAll = _barrelIndex == BARREL_COUNT;
                yield return GetLastRoundMessage(totalWin, response.icons, isWinAll);
                var finishMesage = GetFinishMessage(response, null);
                finishMesage.SetValue(WIN_TYPE, isWinAll ? WIN_STATE : LOSE_STATE);
                yield return new NextRoundMessage(MiniGameEngine.LastRoundIndex, finishMesage);
            }
        }

        private IMessageCore GetLastRoundMessage(int totalWin, List<int> values, bool isWinAll)
        {
            var roundMessage = new RoundMessage(isWinAll ? StopMessageResult.StopInWinState : StopMessageResult.Stop)
            {
                AllValues = values.Cast<object>(),
                TotalWin = totalWin
            };
            var notSelectedItems = new List<int>(MAX_PICKS - _selectedItems.Count);
            var dimmedIndexes = new List<int>(notSelectedItems.Capacity);
            var states = new List<string>(notSelectedItems.Capacity);
            // Every unpicked index from 0 to 17 is listed; positive values get the dimmed state
            // and their text index, all others the oil state.
            for (var i = 0; i < MAX_PICKS; i++)
            {
                if (!_selectedItems.Contains(i))
                {
                    notSelectedItems.Add(i);
                    if (values[i] > 0)
                    {
                        dimmedIndexes.Add(i);
                        states.Add(DIMMED_STATE);
                    }
                    else
                    {
                        states.Add(OIL_DIMMED_STATE);
                    }
                }
            }

            roundMessage.SetValue(NOT_SELECTED_ITEMS_KEY, notSelectedItems);
            // The lose ending dims leftovers in place, while the win ending animates them and
            // sends one particle index per unselected item.
            if (!isWinAll)
            {
                roundMessage.SetValue(NOT_SELECTED_TEXTS_KEY, dimmedIndexes);
                roundMessage.SetValue(STATES_KEY, states);
            }
            else
            {
                roundMessage.DynamicActions.Add(SHOW_UNSELECTED_ITEMS_KEY, ShowUnselectedItems(notSelectedItems));
                roundMessage.SetValue(PARTICLES_KEY, Enumerable.Range(0, notSelectedItems.Count));
            }

            return roundMessage;
        }

        private AbstractAction ShowUnselectedItems(List<int> indexes)
        {
            var scene = MiniGameEngine.CurrentRound.Scene;
            // Without a scene or items there is nothing to animate, so an empty action is returned
            // instead.
            if (scene == null || indexes == null || indexes.Count == 0)
            {
                return new EmptyAction();
            }

            const int parallelCount = 3;
            var animDuration = 850f;
            var actions = new List<AbstractIntervalAction>();
            // Items are dealt round-robin to three lanes, each with its own win_effect object;
            // lane i waits animDuration*i/3, about 0, 283 and 567, before starting. A lane with no
            // items, such as lane 2 when only two items remain, is left out.
            for (var i = 0; i < parallelCount; i++)
            {
                var boom = scene.BFSearch<SceneObject>(new FastString($"win_effect_{i}"));
                var animation = GetWinItemAnimation(i, parallelCount, indexes, scene, boom, animDuration);
                if (animation.Any())
                {
                    var seq = new SequenceAction(new EmptyAction(animDuration * i / parallelCount), new SequenceAction(animation));
                    actions.Add(seq);
                }
            }

            return new ParallelAction(actions);
        }

        private List<AbstractIntervalAction> GetWinItemAnimation(int startiIndex, int skip, List<int> indexes, SceneObject scene, SceneObject boom, float animDuration)
        {
            var winAnim = new List<AbstractIntervalAction>();
            var itemSound = scene.BFSearch<SceneObject>(new FastString("item_sound"));
            // Takes every skip-th index from startiIndex; per item the effect is reset, moved onto
            // the item and item_sound is switched off, then win states are posted to all of them
            // while animDuration elapses.
            for (var j = startiIndex; j < indexes.Count; j += skip)
            {
                var item = scene.BFSearch<SceneObject>(new FastString($"item_{indexes[j]}"));
                var text = scene.BFSearch<SceneObject>(new FastString($"text_{indexes[j]}"));
                var oil = scene.BFSearch<SceneObject>(new FastString($"oil_{indexes[j]}"));
                winAnim.Add(new SequenceAction(
                    new FuncAction(() => boom.PostStateMachineEvent("default")),
                    new FuncAction(() => boom.Model.Position = item.Model.Position),
                    new FuncAction(() => itemSound.PostStateMachineEvent("off")),
                    new ParallelAction(
                        new EmptyAction(animDuration),
                        new FuncAction(() => boom.PostStateMachineEvent(WIN_STATE)),
                        new FuncAction(() => item.PostStateMachineEvent(WIN_STATE)),
                        new FuncAction(() => oil.PostStateMachineEvent(WIN_STATE)),
                        new FuncAction(() => text.PostStateMachineEvent("win_dimmed")),
                        new FuncAction(() => itemSound.PostStateMachineEvent(WIN_STATE))
                    )
                ));
            }

            return winAnim;
        }

        private IEnumerable<IRoundMessage> GetCustomRoundMessage(int totalWin, int selectedValue, int selectionIndex)
        {
            // Every pick first spends one pick and reports the new count together with the
            // selection.
            var updatePicksMessage = new RoundMessage(UserChoice.NotAvailable) {Picks = --_picks};
            updatePicksMessage.SelectionArgs = GetSelectionArgs(selectionIndex);
            yield return updatePicksMessage;
            var message = base.GetRoundMessage(totalWin, _picks, selectedValue, selectionIndex);
            // A negative value grants its magnitude in picks: with 3 picks the decrement leaves 2,
            // then a -3 pick sets WinPicks 2, Picks 5 and BurrelIndex to the counter's old value
            // before it increments.
            if (selectedValue < 0)
            {
                message.SetValue(WIN_PICKS_KEY, _picks);
                _picks -= selectedValue;
                message.Picks = _picks;
                message.Result = UserChoice.BonusNonTerminalWin;
                message.SetValue(BURREL_INDEX_KEY, _barrelIndex++);
            }
            else
            {
                message.Result = UserChoice.BonusTerminalWin;
            }

            yield return message;
            // A barrel pick gets a follow-up copy whose result is Continue while the bonus is open
            // and Finish once it is closed.
            if (message.Result == UserChoice.BonusNonTerminalWin)
            {
                //after win barrel
                yield return new RoundMessage((RoundMessage) message)
                {
                    Result = BonusGameState != BonusState.Closed ? UserChoice.Continue : UserChoice.Finish
                };
            }
        }
    }
}
