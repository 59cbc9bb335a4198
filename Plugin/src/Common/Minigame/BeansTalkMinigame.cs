/*
 * Runs a one-pick-per-step bonus and turns each bonus response into round messages: a
 * RestoreSelection message carrying per-item visual states, then either an EndRound message that
 * advances the step or a finish message. _step starts at 1 and goes up once for each round that
 * does not close the bonus. When the bonus closes on step 6 with a positive pick, _isBigWinBonus
 * is set; this chooses the finish message result and the win type that PrepareFinalMessage writes.
 * Restore rebuilds every past round and replays it through GetRoundMessages, so the step counter
 * is rebuilt the same way as in live play.
 */
using System.Collections.Generic;
using System.Linq;
using ValvoRix.Infrastructure;
using ValvoRix.Infrastructure.Helpers;
using MinigameEngine.Core.Messaging;
using MinigameEngine.Infrastructure.Messaging;
using Slots.Common.Plugin.Model;

namespace Plugin.Common.Minigame
{
    class BeansTalkMinigame : ISubMinigame
    {
        private const string VALUES_KEY = "Values";
        private const string ITEM_STATES_KEY = "ItemStates";
        private const string ARROW_STATES_KEY = "ArrowStates";
        private const string TEXT_STATES_KEY = "TextStates";
        private const string JACK_STATE_KEY = "JackState";
        private const string WIN_TYPE_KEY = "WinType";

        private const string PICK_STATE = "pick";
        private const string HIDE_STATE = "hide";
        private const string STATIC_STATE = "static";
        private const string HAND_STATE = "hand";

        private const string WIN_STATE = "win";
        private const string LOSE_STATE = "lose";

        private const string VIME_STATES_KEY = "VimeStates";
        private const string DOWN_STATE = "down";
        private const string BLUR_STATE = "blur";

        private const string ITEM_SOUND_STATE = "ItemSoundState";

        /// <summary>
        /// Step value at which a positive pick shows treasure states and counts as a big win when
        /// the bonus closes.
        /// </summary>
        private const int LAST_STEP_INDEX = 6;

        /// <summary>
        /// Starts at 1 and is pre-incremented in the EndRound message, so SelectedValue is the next
        /// step's number (2 after the first open round).
        /// </summary>
        private int _step = 1;
        /// <summary>
        /// Read by PrepareFinalMessage and GetFinishMessage, so it must be set before either runs.
        /// </summary>
        bool _isBigWinBonus;

        #region Implementation of ISubMinigame

        public void InitializeStartMessage(IRoundMessage initMessage)
        { }

        public bool BreakSelection(int selection)
        {
            // Every selection is passed on; nothing is blocked here.
            return false;
        }

        public INextRoundMessage GetRestoreMessage(BonusLevelResponse bonusMessage, List<IMessageCore> restoreMessages,
                                                   System.Func<int, SelectionEventArgs> getSelectionArgs)
        {
            // Zip pairs each user choice with that level's saved values and stops at the shorter
            // list; each level's values become an int list indexed by item.
            var iconsAndIndexes = bonusMessage.userChoices.Zip(bonusMessage.savedDataByLevels, (s, v) => new { Selection = (int)s, Values = v.Cast<int>().ToList() });
            var allGameRounds = iconsAndIndexes.Select(x => new BonusLevelResponse { userSelection = x.Selection, icons = x.Values });
            int totalWin = 0;
            foreach (var gameRound in allGameRounds)
            {
                // The picked item's value is the level win, and amount is the running total, e.g.
                // levels [0,5,0] with pick 1, then [3,0,0] with pick 0, give level wins 5 and 3
                // and totals 5 and 8.
                gameRound.levelAmount = gameRound.icons[gameRound.userSelection];
                totalWin += gameRound.icons[gameRound.userSelection];
                gameRound.amount = totalWin;
                var args = getSelectionArgs(gameRound.userSelection);
                args.RestoreDefaults = true;
                // GetRoundMessages is a lazy iterator; AddRange enumerates it fully, which runs
                // its step and finish logic for each restored round in order.
                restoreMessages.AddRange(GetRoundMessages(gameRound, args));
            }
            return new NextRoundMessage(1, new RoundMessage());
        }

        public IEnumerable<IMessageCore> GetRoundMessages(BonusLevelResponse response, SelectionEventArgs selectionArgs)
        {
            // Every list below holds one entry per icon in icon order, so the client can match
            // states to items by index.
            selectionArgs.RestoreDefaults = true;
            var message = new RoundMessage
            {
                Result = MessageResult.RestoreSelection,
                SelectionArgs = selectionArgs,
                TotalWin = (int)response.amount
            };
            message.SetValue(VALUES_KEY, response.icons);
            message.SetValue(ITEM_STATES_KEY, response.icons.Select((v, i) => GetItemState(v, i == response.userSelection, _step == LAST_STEP_INDEX)).ToList());
            message.SetValue(ARROW_STATES_KEY, response.icons.Select((v, i) => i == response.userSelection ? PICK_STATE : HIDE_STATE).ToList());
            message.SetValue(TEXT_STATES_KEY, response.icons.Select((v, i) => GetTextState(v, i == response.userSelection)).ToList());
            message.SetValue(VIME_STATES_KEY, response.icons.Select((v, i) => i == response.userSelection ? DOWN_STATE : BLUR_STATE).ToList());
            // The jack is static when the picked item paid anything, otherwise it shows the hand
            // state.
            message.SetValue(JACK_STATE_KEY, response.levelAmount > 0 ? STATIC_STATE : HAND_STATE);
            message.SetValue(ITEM_SOUND_STATE, GetItemSoundState(response.levelAmount, _step == LAST_STEP_INDEX));

            yield return message;

            // This code runs only when the caller enumerates past the first message, so the step
            // counter moves only if the whole sequence is consumed.
            if (response.GetBonusState() != BonusState.Closed)
            {
                yield return new RoundMessage(MessageResult.EndRound) { Picks = 1, SelectedValue = ++_step };
            }
            else
            {
                // Set before GetFinishMessage, which reads it to choose between OpenLocalSelection
                // and ClearSelections.
                _isBigWinBonus = _step == LAST_STEP_INDEX && response.levelAmount > 0;
                yield return GetFinishMessage(response);
            }

        }

        public IMessageCore PrepareFinalMessage(IRoundMessage finishMessage)
        {
            // The flag stays false unless a closing round hit step 6 with a positive pick, so the
            // default is the lose state.
            finishMessage.SetValue(WIN_TYPE_KEY, _isBigWinBonus ? WIN_STATE : LOSE_STATE);
            return finishMessage;
        }

        #endregion

        private IMessageCore GetFinishMessage(BonusLevelResponse response)
        {
            return new RoundMessage(_isBigWinBonus ? MessageResult.OpenLocalSelection : MessageResult.ClearSelections);
        }

        /// <summary>
        /// For example, levelAmount 10 on the last step gives "treasure", 10 on any other step
        /// gives "money_bag", and 0 or less gives the hand state.
        /// </summary>
        private object GetItemSoundState(double levelAmount, bool isLastRound)
        {
            if (levelAmount > 0 & isLastRound)
            {
                return "treasure";
            }
            if (levelAmount > 0)
            {
                return "money_bag";
            }
            return HAND_STATE;
        }

        /// <summary>
        /// The checks run from most to least specific: a positive picked item on the last step
        /// gives "treasure", a positive picked item gives "coins", a positive item not picked gives
        /// "coins_disable", a picked item of zero or less gives "default", and anything else gives
        /// "giant".
        /// </summary>
        private object GetItemState(int value, bool isSelectgedItem, bool isLastRound)
        {
            if (value > 0 & isSelectgedItem & isLastRound)
            {
                return "treasure";
            }
            if (value > 0 & isSelectgedItem)
            {
                return "coins";
            }
            if (value > 0)
            {
                return "coins_disable";
            }
            if (isSelectgedItem)
            {
                return "default";
            }
            return "giant";
        }

        /// <summary>
        /// A picked positive item shows "blue", an unpicked positive item shows "gray", and any
        /// item of zero or less shows "default".
        /// </summary>
        private object GetTextState(int value, bool isSelectgedItem)
        {
            if (value > 0 & isSelectgedItem)
            {
                return "blue";
            }
            if (value > 0)
            {
                return "gray";
            }

            return "default";
        }
    }
}
