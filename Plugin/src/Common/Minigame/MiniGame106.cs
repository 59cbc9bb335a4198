/*
 * Runs a three-pick game that turns each server bonus response into a pick message tagged with an
 * item state, followed by either a waiting message or, once the bonus closes, a full board reveal
 * and a finish message. Restore rebuilds past picks by feeding a one-value response for each saved
 * choice through the same conversion.
 */
using System.Collections.Generic;
using System.Linq;
using ValvoRix.Infrastructure;
using MinigameEngine.Core.Messaging;
using MinigameEngine.Infrastructure.Messaging;
using Plugin.MiniGame;
using Slots.Common.Plugin;
using Slots.Common.Plugin.Model;

namespace Plugin.Common.Minigame
{
    public class MiniGame106 : MiniGamePluginV3
    {
        private const int MAX_PICKS = 3;

        private const string VALUES_KEY = "Values";

        private const string STATES_KEY = "States";

        private const string WIN_STATE_KEY = "WinState";

        public MiniGame106(GameService gameService, StartParams startParams) : base(1, 106, gameService, startParams)
        {
        }

        protected override void InitializeStartMessage(IRoundMessage initMessage, BonusLevelResponse bonusMessage)
        {
            initMessage.Picks = MAX_PICKS;
            base.InitializeStartMessage(initMessage, bonusMessage);
        }

        protected override INextRoundMessage CreateRestoreMessages(BonusLevelResponse bonusMessage)
        {
            var choices = bonusMessage.userChoices.Cast<int>().ToList();
            for (var i = 0; i < choices.Count; i++)
            {
                // The built response leaves amount at zero, so the pick value comes from
                // icons.Last(), which is the saved values[i].
                RestoreMessages.AddRange(ConvertResponceToMessage(new BonusLevelResponse {userSelection = choices[i], icons = new List<int> { bonusMessage.values[i]}}, choices[i]));
            }
            return new NextRoundMessage(0, new RoundMessage { Picks = MAX_PICKS }) {PlayStartAnimation = choices.Count == 0};
        }

        protected override IEnumerable<IMessageCore> ConvertResponceToMessage(BonusLevelResponse response, int localSelection)
        {
            var selectionArgs = GetSelectionArgs(response.userSelection);
            // A positive amount reads the picked index from the full icon list; otherwise the last
            // icon is taken.
            long value = response.amount > 0 ? response.icons[response.userSelection] : response.icons.Last();
            var pickMessage = new RoundMessage {Result = UserChoice.BonusNonTerminalWin, SelectionArgs = selectionArgs, SelectedValue = value};
            pickMessage.SetValue(WIN_STATE_KEY, GetItemState(value));
            yield return pickMessage;
            if (BonusGameState != BonusState.Closed)
            {
                yield return new RoundMessage(UserChoice.NotAvailable);
            }
            else
            {
                yield return GetFinalMessage(response, selectionArgs);
                // Because this is an iterator, these queue calls run only when the caller requests
                // the element after the final message, and before the finish message is built.
                StopMessagesQueue(true);
                ClearMessagesQuery();
                yield return new NextRoundMessage(MiniGameEngine.LastRoundIndex, GetFinishMessage(response, null));
            }
        }

        private IMessageCore GetFinalMessage(BonusLevelResponse response, SelectionEventArgs selectionArgs)
        {
            var finalMessage = new RoundMessage
            {
                Result = StopMessageResult.Stop,
                SelectionArgs = selectionArgs
            };
            finalMessage.SetValue(VALUES_KEY, response.icons);
            finalMessage.SetValue(STATES_KEY, response.icons.Select(v => GetItemState(v)));
            return finalMessage;
        }

        private string GetItemState(long value)
        {
            // Negative values become multiplier labels, -3 giving x3; zero and positive values
            // share the other state.
            if (value < 0)
            {
                return $"x{System.Math.Abs(value)}";
            }

            return "other";
        }
    }
}
