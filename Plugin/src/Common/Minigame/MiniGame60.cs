/*
 * Runs a step-along bonus in three rounds. In round 1 each server response picks an entry whose
 * value is how many stones a chief jumps forward, and the plugin turns it into a pre-jump message,
 * one message per jump and an idle message. `_currentStoneIndex` and `_totalWin` carry the
 * position and the reached stone's value between responses. Walking past the last stone sends the
 * game to round 2 and sets a flag that OnRoundLoaded uses to push on to round 3. A closed game in
 * round 1 and any pick in a later round end in the last round, and restoring replays saved stages
 * through the same builders.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ValvoRix.Infrastructure;
using Evtero;
using Evtero.Actions;
using Evtero.SceneV2.Widgets;
using MinigameEngine.Infrastructure.Messaging;
using MinigameEngine.Core.Messaging;
using MinigameEngine;
using Plugin.MiniGame;
using Slots.Common.Plugin;
using Slots.Common.Plugin.Model;

namespace Plugin.Common.Minigame
{
    public class MiniGame60 : MiniGamePluginV3
    {
        /// <summary>
        /// Index of the stone the chief stands on; -1 means before the first stone, so the first
        /// jump lands on 0, and reaching `_initValues.Count` means the chief has passed the last
        /// stone.
        /// </summary>
        protected int _currentStoneIndex = -1;
        /// <summary>
        /// Start values after ConvertServerValue, one per stone; this is the response's own values
        /// list, converted in place.
        /// </summary>
        private List<int> _initValues = null;
        private int _totalWin = 0;
        /// <summary>
        /// Written by GetJumpState on every jump and read by GetPostJumpMessage, so the idle
        /// message shows the stance left by the last jump.
        /// </summary>
        private string _afterJumpState = null;
        private int _slotMultiplier = 0;
        private int _slotBet = 0;
        /// <summary>
        /// Set when a round-1 response walks past the last stone; OnRoundLoaded consumes it once
        /// round 2 has loaded.
        /// </summary>
        private bool _thirdRoundTransition = false;

        public MiniGame60(GameService gameService, StartParams startParams)
            : base(1, 60, gameService, startParams)
        {
        }

        protected override void InitializeStartMessage(IRoundMessage initMessage, BonusLevelResponse bonusMessage)
        {
            base.InitializeStartMessage(initMessage, bonusMessage);            
            
            if (bonusMessage != null)
            {
                _initValues = bonusMessage.values;
                // Integer division: e.g. multiplayer 20 and winningSet 2 give 10.
                _slotMultiplier = bonusMessage.multiplayer / bonusMessage.winningSet;
                _slotBet = (int)bonusMessage.totalbet;
                // Converting in place also changes bonusMessage.values, since `_initValues` refers
                // to the same list.
                for (int i = 0; i < _initValues.Count; i++)
                {
                    _initValues[i] = ConvertServerValue(_initValues[i]);
                }
            }
            
            if (_initValues != null)
            {
                initMessage.AllValues = _initValues.Cast<object>();
            }
            
        }

        
        /// <summary>
        /// Divides before multiplying, so any remainder is dropped: with multiplier 10 and bet 5,
        /// 200 gives 20 * 5 = 100, and 25 gives 2 * 5 = 10.
        /// </summary>
        private int ConvertServerValue(int multipliedValue)
        {
            return multipliedValue / _slotMultiplier * _slotBet;
        }

        protected override void OnRoundLoaded(object sender, EventArgs e)
        {
            base.OnRoundLoaded(sender, e);
            // Round 2 is entered only to be left: once it has loaded, the engine is sent on to the
            // next round with the win of the last stone reached. The flag is then cleared so a
            // later load does nothing.
            if (_thirdRoundTransition)
            {
                MiniGameEngine.ProceedMessage(new NextRoundMessage(MiniGameEngine.CurrentRoundIndex + 1, new RoundMessage()
                {
                    TotalWin = _totalWin
                }), false);
                _thirdRoundTransition = false;
            }
        }

        protected override IEnumerable<IMessageCore> ConvertResponceToMessage(BonusLevelResponse response, int localSelection)
        {
            // Round 1 is the stone path; any other round is handled as the single pick that ends
            // the game.
            if (MiniGameEngine.CurrentRoundIndex == 1)
            {
                RoundMessage preJumpMsg = GetPreJumpMessage(response.values, response.userSelection);
                yield return preJumpMsg;

                // A closed state after this response means the pick ended the bonus; the pre-jump
                // message already used the same state for its win/lose texts.
                if (BonusGameState != BonusState.Closed)
                {
                    int chiefAdvance = response.values[response.userSelection];

                    // Each step yields its own jump message so the client animates stone by stone;
                    // GetChiefJumpMessage reads the index just advanced.
                    for (int i = 0; i < chiefAdvance; i++)
                    {
                        _currentStoneIndex++;
                        yield return GetChiefJumpMessage();
                        // With 10 stones, index 10 is one past the last: from index 8 a value of 3
                        // reaches 9, then 10, and the third step is never played.
                        if (_initValues != null && _currentStoneIndex == _initValues.Count)                            
                        { 
                            yield return new RoundMessage()
                            {
                                Result = MessageResult.TotalWin,
                            };
                       
                            yield return new NextRoundMessage(MiniGameEngine.CurrentRoundIndex + 1, new RoundMessage());
                            // Iterators run lazily, so this flag is set only when the engine asks
                            // for the element after the NextRoundMessage.
                            _thirdRoundTransition = true;
                            yield break;
                        }
                    }

                    yield return GetPostJumpMessage(preJumpMsg);
                }
                else
                {
                    // Lost path: goal reached, then a jump to the last round with a "lose" finish.
                    yield return new RoundMessage(MessageResult.GoalRiched);
                    yield return new NextRoundMessage(MiniGameEngine.LastRoundIndex, GetFinishMessage(response));
                }
            }
            else
            {
                yield return GetRound2Message(response);
                yield return new NextRoundMessage(MiniGameEngine.LastRoundIndex, GetFinishMessage(response));
            }         
        }

        protected override IRoundMessage GetFinishMessage(BonusLevelResponse response, string formula = null)
        {
            IRoundMessage result;

            // Round 1 only ends here on a loss, so its formula has no advance count; later rounds
            // add the count of the value the user picked.
            if (MiniGameEngine.CurrentRoundIndex == 1)
            {
                result = base.GetFinishMessage(response, BonusHelper.GetFinishFormula(response.totalWin, _slotMultiplier));
                result.SetValue("resultState", "lose");
            }
            else
            {
                int advanceCount = response.values[response.userSelection];
                result = base.GetFinishMessage(response, BonusHelper.GetFinishFormula(response.totalWin, _slotMultiplier, advanceCount));
                result.SetValue("resultState", "win");
            }

            return result;
        }

        private RoundMessage GetRound2Message(BonusLevelResponse response)
        {
            RoundMessage result = new RoundMessage();
            List<int> unselectedIndexes = new List<int>();

            // Every index except the user's choice is listed so the client can reveal the other
            // entries.
            for (int i = 0; i < response.values.Count; i++)
            {
                if (i != response.userSelection)
                    unselectedIndexes.Add(i);
            }

            // Only the amount is converted; AllValues and SelectedValue are sent as the server
            // gave them.
            result.TotalWin = ConvertServerValue((int)response.amount);
            result.AllValues = response.values.Cast<object>();
            result.SelectedValue = response.values[response.userSelection];
            result.SetValue("selectedIndex", response.userSelection);
            result.SetValue("unselectedIndexes", unselectedIndexes);
            return result;
        }

        private RoundMessage GetPreJumpMessage(List<int> values, int userSelection)
        {
            RoundMessage result = new RoundMessage() { Result = MessageResult.PlaySwichLevels };
            List<object> unselectedIndexes = new List<object>();
            List<object> unselectedTextStates = new List<object>();

            for (int i = 0; i < values.Count; i++)
            {
                if (i != userSelection)
                {
                    unselectedIndexes.Add(i);
                    // Unpicked entries with value zero show the dimmed collect text, nonzero ones
                    // the dimmed win text.
                    unselectedTextStates.Add(values[i] != 0 ? "text_winDim" : "text_collectDim");
                }
            }

            result.AllValues = values.Cast<object>();
            result.SetValue("selectedIndex", userSelection);
            result.SetValue("selectedState", BonusGameState != BonusState.Closed ? "win" : "lose");
            result.SetValue("selectedTextState", BonusGameState != BonusState.Closed ? "text_win" : "text_collect");
            result.SetValue("unselectedIndexes", unselectedIndexes);
            result.SetValue("unselectedTextStates", unselectedTextStates);
            return result;
        }

        private RoundMessage GetPostJumpMessage(RoundMessage preJump, bool activateButtons = true)
        {
            // Built as a copy of the pre-jump message, so the idle state keeps its indexes and
            // text states.
            RoundMessage result = new RoundMessage(preJump) { Result = MessageResult.PlaySwichLevelsIdle };
            result.SetValue("afterJumpState", _afterJumpState);            
            result.SetValue("Touchable", activateButtons);

            return result;
        }

        private RoundMessage GetChiefJumpMessage()
        {
            RoundMessage result = new RoundMessage() { Result = MessageResult.Picked };

            // The client's numbering is one ahead of `_currentStoneIndex`: after the first jump,
            // index 0 goes out as stoneIndex 1 with prevStoneIndex 0.
            int stoneIndex = _currentStoneIndex + 1;
            result.SetValue("stoneIndex", stoneIndex);
            result.SetValue("prevStoneIndex", stoneIndex - 1);
            result.SetValue("jumpState", GetJumpState(_currentStoneIndex));

            // When the index equals `_initValues.Count` there is no stone value, so `_totalWin`
            // keeps the last stone's value, which is what round 3 receives.
            if (_initValues != null && _initValues.Count > _currentStoneIndex)
                _totalWin = _initValues[_currentStoneIndex];

            result.TotalWin = _totalWin;

            return result;
        }

        /// <summary>
        /// Maps a stone index to a jump animation: 5 and 6 jump forward, 7 to 13 jump right, all
        /// others jump left. Stone 8 gives "jump_right" and leaves "stay_right"; stone 2 gives
        /// "jump_left" and "stay_left".
        /// </summary>
        private string GetJumpState(int stone)
        {
            _afterJumpState = "stay_right";

            if (stone == 5 || stone == 6)
                return "jump_forward";

            if (stone >= 7 && stone <= 13)
                return "jump_right";

            _afterJumpState = "stay_left";
            return "jump_left";
        }

        protected override INextRoundMessage CreateRestoreMessages(BonusLevelResponse bonusMessage)
        {
            RoundMessage externalInit = new RoundMessage();
            // Sets `_initValues`, `_slotMultiplier` and `_slotBet` before any value is converted
            // or any jump replayed.
            InitializeStartMessage(externalInit, bonusMessage);

            List<List<object>> stages = bonusMessage.savedDataByLevels;
            // Throws if userChoices is not a List<object>; a null userChoices stays null and is
            // handled by the check below.
            List<int> userChoices = bonusMessage.userChoices?.OfType<int>().ToList();

            if (stages != null && userChoices != null)
            {
                // Still on the path: each saved stage is replayed with the live builders, so
                // `_currentStoneIndex` and `_totalWin` end where the player left them.
                if (IsRestoredFirstStage(stages, userChoices))
                {                    
                    for (int i = 0; i < stages.Count && i < userChoices.Count; i++)
                    {
                        List<int> values = stages[i].OfType<int>().ToList();
                        RoundMessage preJump = GetPreJumpMessage(values, userChoices[i]);
                        RestoreMessages.Add(preJump);

                        int jumps = values[userChoices[i]];
                        for (int k = 0; k < jumps; k++)
                        {

                            _currentStoneIndex++;
                            RestoreMessages.Add(GetChiefJumpMessage());
                        }

                        // Only the idle message of the last replayed stage accepts input.
                        bool postJumpTouchable = i == stages.Count - 1;
                        RestoreMessages.Add(GetPostJumpMessage(preJump, postJumpTouchable));
                    }

                    return new NextRoundMessage(1, externalInit);
                }
                else
                {
                    // The chief had passed the last stone: the restore enters round 2 and queues
                    // round 3 with the saved bonus win, converted like the start values.
                    _totalWin = ConvertServerValue((int)bonusMessage.bonusWinSum);
                    externalInit.TotalWin = _totalWin;
                    RestoreMessages.Add(new NextRoundMessage(3, externalInit));
                    return new NextRoundMessage(2, new RoundMessage());   
                }
            }

            // Without saved stages or choices nothing is replayed and null is returned.
            return null;
        }

        /// <summary>
        /// Sums the picked value of each stage, i.e. the jumps made. Since `_currentStoneIndex`
        /// starts at -1, the chief passes the last stone only after Count + 1 jumps: with 10
        /// stones, 10 jumps still count as round 1 and 11 do not.
        /// </summary>
        private bool IsRestoredFirstStage(List<List<object>> stages, List<int> userChoices)
        {
            int jumpCount = 0;
            for (int i = 0; i < stages.Count && i < userChoices.Count; i++)
            {
                jumpCount += (int)stages[i][userChoices[i]];
            }

            return _initValues != null && jumpCount <= _initValues.Count;
        }

        protected override void OnUserSelection(object sender, SelectionEventArgs e)
        {
            // Round 0 is the intro: a selection there sends an empty message and moves to round 1
            // without a server response; later selections go to the base class.
            if (MiniGameEngine.CurrentRoundIndex == 0)
            {
                //new rounds
                RoundMessage firstBonusMessage = new RoundMessage();
                MiniGameEngine.ProceedMessage(firstBonusMessage, false);
                MiniGameEngine.ProceedMessage(new NextRoundMessage(1, firstBonusMessage), false);
            }
            else
            {
                //round message
                base.OnUserSelection(sender, e);
            }            
        }
    }
}
