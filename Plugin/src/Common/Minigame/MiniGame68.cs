/*
 * Runs a one-board pick game where each revealed item is coins, extra picks or a multiplier,
 * chosen by a levelAmount of any other value, -1 or -2. OnUserSelection hides the start hint on
 * the first click and drops clicks on items already in _userSelection. Each server response then
 * yields a click animation, an outcome animation and, once the game closes, dimmed reveals of
 * every unpicked item plus the finish message. _picks feeds the UserPicks value and is reset from
 * bonusMaxLevel on every response. CreateRestoreMessages replays saved choices and records them so
 * they cannot be clicked again.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ValvoRix.Infrastructure;
using ValvoRix.Infrastructure.Helpers;
using BrivaRix.Common.Utils;
using MinigameEngine.Core.Messaging;
using MinigameEngine.Infrastructure.Messaging;
using Evtero;
using Slots.Common.Plugin;
using Slots.Common.Plugin.Model;
using Plugin.MiniGame;
using MinigameEngine.Core;

namespace Plugin.Common.Minigame
{
    public class MiniGame68 : MiniGamePluginV3
    {
        #region Private fields

        /// <summary>
        /// Feeds the UserPicks value; set from bonusMaxLevel at start and after every response.
        /// </summary>
        private int _picks;
        /// <summary>
        /// Board indexes already chosen, filled on each response and on restore; it blocks repeat
        /// clicks and decides which items get a final reveal.
        /// </summary>
        private List<int> _userSelection = new List<int>();
        /// <summary>
        /// True until the first click or a restore, so the hide message goes out at most once.
        /// </summary>
        private bool _needToShowStartHint;

        #endregion

        public MiniGame68(GameService gameService, StartParams startParams)
            : base(1, 68, gameService, startParams)
        {
            _needToShowStartHint = true;
        }

        #region Overrides of MiniGamePluginV3

        protected override void InitializeStartMessage(IRoundMessage initMessage, BonusLevelResponse bonusMessage)
        {
            initMessage.SetValue("Multiplier", bonusMessage.multiplayer);
            initMessage.SetValue("UserPicks", bonusMessage.bonusMaxLevel);
            // Picks is always 24 here, separate from bonusMaxLevel, which goes into UserPicks and
            // _picks.
            initMessage.Picks = 24;
            initMessage.TotalWin = (int)bonusMessage.amount;

            _picks = bonusMessage.bonusMaxLevel;

            // All values are set before the base call, which receives the filled message.
            base.InitializeStartMessage(initMessage, bonusMessage);
        }

        private void InitRoundMessage(RoundMessage message, BonusLevelResponse response)
        {
            message.SelectedValue = response.userSelection;
            // For example levelAmount -2 selects the multiplier element, -1 the picks element, and
            // 50 the coins element.
            switch ((int)response.levelAmount)
            {
                case -2:
                    message.SetValue("ElementName", "multiplier");
                    message.SetValue("PartName", "part_sants");
                    break;
                case -1:
                    message.SetValue("ElementName", "picks");
                    message.SetValue("PartName", "part_elf");
                    break;
                default:
                    message.SetValue("ElementName", "coins");
                    message.SetValue("PartName", "part_coins");
                    break;
            }
            message.Result = MessageResult.StartAnimation;
        }

        protected override void OnUserSelection(object sender, SelectionEventArgs e)
        {
            // The hint is hidden even if this click turns out to be a repeat, because this check
            // runs before the duplicate test.
            if (_needToShowStartHint)
            {
                _needToShowStartHint = false;

                var message = new RoundMessage();
                message.SetValue("StateName", "hide");
                message.Result = MessageResult.CustomMessage;
                MiniGameEngine.ProceedMessage(message, false);
            }

            // A repeat click on a chosen item stops here and never reaches the base handler.
            if (_userSelection.Exists(index => index == e.Index))
                return;

            base.OnUserSelection(sender, e);
        }

        private void CreateFinishMessage(RoundMessage finishAnimMsg, BonusLevelResponse response, int itemId)
        {
            // The reveal depends on the item's own value: -2 dims as up_1_dim and -1 as up_2_dim,
            // both with an empty value text, while any other value is shown with up_3_dim.
            var responseValue = (response.zIcons[itemId] as Icon).value;
            switch (responseValue)
            {
                case -2:
                    finishAnimMsg.SetValue("ItemValue", "");
                    finishAnimMsg.SetValue("DimStateName", "up_1_dim");
                    break;
                case -1:
                    finishAnimMsg.SetValue("ItemValue", "");
                    finishAnimMsg.SetValue("DimStateName", "up_2_dim");
                    break;
                default:
                    finishAnimMsg.SetValue("ItemValue", (response.zIcons[itemId] as Icon).value);
                    finishAnimMsg.SetValue("DimStateName", "up_3_dim");
                    break;
            }

            finishAnimMsg.SelectedValue = itemId;
            finishAnimMsg.Result = MessageResult.FinishRound;
        }

        protected override IEnumerable<IMessageCore> ConvertResponceToMessage(BonusLevelResponse response, int localSelection)
        {
            // Checked first because restore may already have added the same index.
            if (!_userSelection.Exists(index => index == localSelection))
                _userSelection.Add(localSelection);

            var clickMessage = new RoundMessage();
            InitRoundMessage(clickMessage, response);
            yield return clickMessage;
            
            var animFinishMessage = new RoundMessage();
            // Pre-decrement: with _picks at 5 the message shows 4; _picks itself is then replaced
            // from bonusMaxLevel below.
            animFinishMessage.SetValue("UserPicks", --_picks);
            // When the game is closed, amount is divided by multiplayer, so an amount of 300 with
            // multiplier 3 shows 100; otherwise amount is used as is.
            animFinishMessage.TotalWin = BonusGameState == BonusState.Closed
                    ? (int)(response.amount / response.multiplayer) // Сумирование бывает не на последний раунд, а тогда затирало то в чем было выиграно
                    : (int)response.amount;

            animFinishMessage.SelectedValue = response.userSelection;
            animFinishMessage.SetValue("DefaultPosition", new Vector2D(-2000, -2000));

            switch ((int)response.levelAmount)
            {
                case -2:
                    animFinishMessage.SetValue("Multiplier", response.multiplayer);
                    animFinishMessage.Result = MessageResult.StartDoubleAmountAnimation;
                    break;
                case -1:
                    animFinishMessage.SetValue("UserPicksNew", response.bonusMaxLevel);
                    animFinishMessage.Result = MessageResult.StartMorePicksAnimation;
                    _picks = response.bonusMaxLevel;
                    break;
                default:
                    animFinishMessage.SetValue("ItemValue", response.levelAmount);
                    animFinishMessage.Result = MessageResult.StartWinAnimation;
                    break;
            }
            // Applies to every outcome, so the server's bonusMaxLevel replaces the local
            // decrement.
            _picks = response.bonusMaxLevel;

            yield return animFinishMessage;
            
            if (BonusGameState == BonusState.Closed) // Обработка Final mesage
            {
                // Every zIcons index the player did not choose gets its own reveal message.
                for (var i = 0; i < response.zIcons.Count; i++)
                {
                    if (!_userSelection.Exists(index => index == i))
                    {
                        var finishAnimMsg = new RoundMessage();
                        CreateFinishMessage(finishAnimMsg, response, i);
                        yield return finishAnimMsg;
                    }
                }

                // NewValues follows all reveals and comes before the finish message.
                yield return new RoundMessage { Result = MessageResult.NewValues };

                // The finish text is built from totalWin, totalbet and the multiplier.
                var finishMessage = GetFinishMessage(response, BonusHelper.GetFinishFormula(response.totalWin, 
                    response.totalbet, response.multiplayer));

                yield return new NextRoundMessage(MiniGameEngine.LastRoundIndex, finishMessage);
            }
        }

        protected override INextRoundMessage CreateRestoreMessages(BonusLevelResponse bonusMessage)
        {
            // Restore skips the hint; the hide message is queued below instead.
            _needToShowStartHint = false;
            var resultMessage = new RoundMessage();
            // Fills the message returned with round 1 and resets _picks from bonusMaxLevel.
            InitializeStartMessage(resultMessage, bonusMessage);

            var message = new RoundMessage();
            message.SetValue("StateName", "hide");
            message.Result = MessageResult.CustomMessage;
            RestoreMessages.Add(message);

            // Both lists are read with the same index, so icons needs at least as many entries as
            // choices.
            var choices = bonusMessage.GetAdditionalValueList<int>("RESTORE_CHOISES");
            var icons = bonusMessage.GetAdditionalValueList<int>("RESTORE_ICONS");

            for (var i = 0; i < choices.Count; i++)
            {
                var finishMessage = new RoundMessage();
                finishMessage.SelectionArgs = GetSelectionArgs(choices[i]);
                finishMessage.Result = MessageResult.RestoreState;
                finishMessage.SelectedValue = choices[i];
                // Restored choices are recorded so later clicks on them are ignored.
                _userSelection.Add(choices[i]);

                // Positive values are coins, -2 a multiplier and -1 extra picks; zero or any other
                // negative value gets neither a value nor an element name.
                if (icons[i] > 0)
                {
                    finishMessage.SetValue("ItemValue", icons[i]);
                    finishMessage.SetValue("ElementName", "coins");
                }
                else if (icons[i] == -2)
                {
                    finishMessage.SetValue("ItemValue", "");
                    finishMessage.SetValue("ElementName", "multiplier");
                }
                else if (icons[i] == -1)
                {
                    finishMessage.SetValue("ItemValue", "");
                    finishMessage.SetValue("ElementName", "picks");
                }

                RestoreMessages.Add(finishMessage);
            }

            // Play resumes at round 1.
            return new NextRoundMessage(1, resultMessage);
        }

        #endregion
    }
}
