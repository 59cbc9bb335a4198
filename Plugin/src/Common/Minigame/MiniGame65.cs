/*
 * Runs a four-stage pick game. A gate pick sets how many picks are left, then guard, couple and
 * chest stages follow, each with as many items as its enum value. Each server response goes
 * through ConvertResponceToMessage, which yields animation, round-finish and next-round messages
 * and moves _currentRound on through GetNextRound. The four private fields are shared state:
 * GetNextRound rebuilds the unpicked index list, the response handler removes the chosen index
 * from it, and GetRoundFinishMessage reports what is left. A zero value shows a key and opens the
 * next stage, while a nonzero value adds points and uses up a pick.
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
using Evtero.Scene;
using Slots.Common.Plugin;
using Slots.Common.Plugin.Model;
using Plugin.MiniGame;
using MinigameEngine.Core;

namespace Plugin.Common.Minigame
{
    public class MiniGame65 : MiniGamePluginV3
    {
        #region Private fields

        /// <summary>
        /// Each stage value equals the number of items it offers, because the index list is built
        /// with Enumerable.Range(0, value); for example SelectGuard (0xC) yields indexes 0 to 11,
        /// and Start yields none.
        /// </summary>
        private enum CurrentRound
        {
            Start          = 0,
            SelectGate     = 0x3,
            SelectGuard    = 0xC,
            SelectCouple   = 0x9,
            SelectChest    = 0x6,
        }

        private CurrentRound _currentRound;

        /// <summary>
        /// Set from the chosen gate's value, reduced by each nonzero pick, and restored from
        /// failsCount.
        /// </summary>
        private int _picksLeft;
        /// <summary>
        /// Running sum of every selected value; it is added in GetNextRoundMessage and restored
        /// from bonusWinSum.
        /// </summary>
        private int _totalWin;
        /// <summary>
        /// Indexes of the current stage not yet chosen; GetNextRound rebuilds it and each response
        /// shrinks it.
        /// </summary>
        private List<int> _notSelectedIndexes;

        #endregion

        public MiniGame65(GameService gameService, StartParams startParams)
            : base(1, 65, gameService, startParams)
        {
            // Moves from the default Start to SelectGate, which also creates the three-entry
            // unpicked list that the first response needs.
            _currentRound = GetNextRound();
        }

        #region Overrides of MiniGamePluginV3

        protected override IEnumerable<IMessageCore> ConvertResponceToMessage(BonusLevelResponse response, int localSelection)
        {
            // Removed before the switch so the round-finish messages below list only the items the
            // player did not choose.
            _notSelectedIndexes.Remove(response.userSelection);
            switch (_currentRound)
            {
                case CurrentRound.SelectGate:
                    yield return GetSelectGateMessage(response);
                    // Must be sent before GetNextRound replaces _notSelectedIndexes with the next
                    // stage's indexes.
                    yield return GetRoundFinishMessage(response);

                    _currentRound = GetNextRound();
                    // The value under the chosen gate becomes the number of picks carried into the
                    // guard stage.
                    _picksLeft = response.icons[response.userSelection];
                    var prepareRoundMessage = new RoundMessage { Result = MessageResult.PrepareValues };
                    prepareRoundMessage.SetValue("picksCount", _picksLeft);
                    prepareRoundMessage.SetValue("winAmount", _totalWin);
                    // Targets the engine round right after the current one.
                    yield return new NextRoundMessage(MiniGameEngine.CurrentRoundIndex + 1, prepareRoundMessage);
                    break;
                default:
                    // Uses the chosen item's value only when the response has exactly one value
                    // per item of this stage, and otherwise the last value; in SelectGuard a
                    // 12-entry list gives icons[userSelection], and any other length gives
                    // icons.Last().
                    var selectedValue = response.icons.Count == (int)_currentRound ?
                        response.icons[response.userSelection] :
                        response.icons.Last();
                    // Only nonzero values cost a pick. The decrement comes before
                    // GetNextRoundMessage so that message reports the new count.
                    if (selectedValue != 0)
                        _picksLeft--;
                    
                    // GetNextRoundMessage also adds the value to _totalWin, so it must run exactly
                    // once per response.
                    yield return GetNextRoundMessage(response);
                    if (BonusGameState == BonusState.Closed)
                    {
                        yield return GetRoundFinishMessage(response);
                        var finishMessage = GetFinishMessage(response);
                        // Reported as a win only when the game closes during the chest stage; a
                        // close in any earlier stage is a loss.
                        finishMessage.SetValue("resultState", _currentRound == CurrentRound.SelectChest ? "win" : "lose");
                        yield return new NextRoundMessage(MiniGameEngine.LastRoundIndex, finishMessage);
                        yield break;
                    }
        
                    // A zero value ends the stage and prepares the next one, carrying picks and
                    // the win total over.
                    if (selectedValue == 0)
                    {
                        yield return GetRoundFinishMessage(response);

                        _currentRound = GetNextRound();
                        var nextPrepareRoundMessage = new RoundMessage { Result = MessageResult.PrepareValues };
                        nextPrepareRoundMessage.SetValue("picksCount", _picksLeft);
                        nextPrepareRoundMessage.SetValue("picksLeftState", _picksLeft < 2 ? "left1" : "default");
                        nextPrepareRoundMessage.SetValue("winAmount", _totalWin);
                        yield return new NextRoundMessage(MiniGameEngine.CurrentRoundIndex + 1, nextPrepareRoundMessage);
                    }
                    break;
            }
        }

        /// <summary>
        /// Returns the following stage without assigning it, but resets _notSelectedIndexes to that
        /// stage's indexes as a side effect; after SelectChest it returns Start with an empty list.
        /// </summary>
        private CurrentRound GetNextRound()
        {
            var newRound = CurrentRound.Start;
            if (_currentRound == CurrentRound.Start)
                newRound = CurrentRound.SelectGate;
            else if (_currentRound == CurrentRound.SelectGate)
                newRound = CurrentRound.SelectGuard;
            else if (_currentRound == CurrentRound.SelectGuard)
                newRound = CurrentRound.SelectCouple;
            else if (_currentRound == CurrentRound.SelectCouple)
                newRound = CurrentRound.SelectChest;
            
            _notSelectedIndexes = Enumerable.ToList(Enumerable.Range(0, (int)newRound));
            return newRound;
        }

        private IMessageCore GetRoundFinishMessage(BonusLevelResponse response)
        {
            var message = new RoundMessage
                {
                    Result = MessageResult.FinishRound
                };

            var notSelectedValues = new List<int>();
            var notSelectedStates = new List<string>();
            // Indexes past the end of the response's value list are skipped, so the value and
            // state lists can be shorter than notSelectedIndexes.
            for (int i = 0; i < _notSelectedIndexes.Count; i++)
            {
                var index = _notSelectedIndexes[i];
                if (index < response.icons.Count)
                {
                    notSelectedValues.Add(response.icons[index]);
                    // Zero values show as a dimmed key, all others as dimmed points.
                    notSelectedStates.Add(response.icons[index] == 0 ? "key_dim" : "points_dim");
                }
            }

            message.SetValue("selectedIndex", response.userSelection);
            message.SetValue("notSelectedIndexes", _notSelectedIndexes);
            message.SetValue("notSelectedValues", notSelectedValues);
            message.SetValue("notSelectedStates", notSelectedStates);
            return message;
        }

        private IMessageCore GetSelectGateMessage(BonusLevelResponse response)
        {
            // Sends every gate value so all gates can be revealed, with the chosen one marked by
            // selectedIndex.
            var roundMessage = new RoundMessage
            {
                Result = MessageResult.StartMorePicksAnimation,
                AllValues = response.icons.Cast<object>()
            };
            roundMessage.SetValue("selectedIndex", response.userSelection);

            return roundMessage;
        }

        private IMessageCore GetNextRoundMessage(BonusLevelResponse response)
        {
            var roundMessage = new RoundMessage
            {
                Result = MessageResult.StartMorePicksAnimation
            };

            // Uses the same length rule as ConvertResponceToMessage, so both pick the same value
            // for one response.
            var selectedValue = response.icons.Count == (int)_currentRound ?
                response.icons[response.userSelection] :
                response.icons.Last();

            _totalWin += selectedValue;

            roundMessage.SetValue("selectedIndex", response.userSelection);
            roundMessage.SetValue("selectedValue", selectedValue);
            roundMessage.SetValue("selectedState", selectedValue == 0 ? "key" : "points");
            roundMessage.SetValue("nextRoundState", selectedValue == 0 ? "open" : "default");
            roundMessage.SetValue("notSelectedIndexes", _notSelectedIndexes);
            roundMessage.SetValue("picksCount", _picksLeft);
            roundMessage.SetValue("picksLeftState", _picksLeft < 2 ? "left1" : "default");
            roundMessage.SetValue("winAmount", _totalWin);
            // The board stays touchable after a points pick; a key pick leaves it untouchable
            // while the stage changes.
            roundMessage.SetValue("touchableState", selectedValue != 0);

            return roundMessage;
        }

        protected override INextRoundMessage CreateRestoreMessages(BonusLevelResponse bonusMessage)
        {
            // bonusLevel counts finished stages: 0 to 3 map to gate through chest, and any other
            // value leaves _currentRound unchanged.
            var lastSelectionsCount = bonusMessage.bonusLevel;
            _totalWin = (int)Math.Round(bonusMessage.bonusWinSum);
            // failsCount is taken as the number of picks still left.
            _picksLeft = bonusMessage.failsCount;

            switch (lastSelectionsCount)
            {
                case 0:
                    _currentRound = CurrentRound.SelectGate;
                    break;
                case 1:
                    _currentRound = CurrentRound.SelectGuard;
                    break;
                case 2:
                    _currentRound = CurrentRound.SelectCouple;
                    break;
                case 3:
                    _currentRound = CurrentRound.SelectChest;
                    break;
            }

            var lastSelections = new List<int>();
            var lastSelectionValues = new List<int>();
            // Built directly here because the stage was assigned without GetNextRound.
            _notSelectedIndexes = Enumerable.ToList(Enumerable.Range(0, (int)_currentRound));

            // Picks already made in the current stage are restored only when this flag is set;
            // otherwise both lists stay empty.
            if (bonusMessage.GetAdditionalValue("USER_CHOISE_IN_NEW_LEWEL", false))
            {
                for (int i = 0; i < bonusMessage.userChoices.Count; i++)
                {
                    var lastSelection = (int)bonusMessage.userChoices[i];
                    _notSelectedIndexes.Remove(lastSelection);

                    lastSelections.Add(lastSelection);
                }

                for (int i = 0; i < bonusMessage.icons.Count; i++)
                {
                    lastSelectionValues.Add(bonusMessage.icons[i]);
                }
            }

            // Show last selections
            var lastSelectionsStateMessage = new RoundMessage
                {
                    Result = MessageResult.RestoreState
                };
            {
                lastSelectionsStateMessage.SetValue("selectedIndexes", lastSelections);
                lastSelectionsStateMessage.SetValue("selectedValues", lastSelectionValues);
            };
            RestoreMessages.Add(lastSelectionsStateMessage);

            var lastMessageParameters = new RoundMessage { Result = MessageResult.PrepareValues };
            {
                lastMessageParameters.SetValue("picksCount", _picksLeft);
                lastMessageParameters.SetValue("picksLeftState", _picksLeft < 2 ? "left1" : "default");
                lastMessageParameters.SetValue("winAmount", _totalWin);
            }

            // The finished-stage count is also the round index to resume at; for example
            // bonusLevel 2 resumes round 2 in the couple stage.
            return new NextRoundMessage(lastSelectionsCount, lastMessageParameters);
        }

        protected override void OnRoundLoaded(object sender, EventArgs e)
        {
            base.OnRoundLoaded(sender, e);

            // На финальном шаге приходит сообщение об успешном завершении игры, но нужно сразу выключить звук
            if (BonusGameState == BonusState.Closed)
            {
                var soundObj = Scene.FindById<SceneObject>((FastString)"sound_main");
                // If the scene has no such object, muting is skipped.
                if (soundObj != null)
                    soundObj.PostStateMachineEventAsync("mute");
            }
        }
        #endregion
    }
}
