/*
 * Runs a two-round pick game on the older engine. Round 1 offers sixteen carrot buttons with
 * several picks, and round 2 offers four egg buttons with a single pick. Server responses become
 * round messages in ConvertResponceToMessage, and OnRoundReady decides when to switch rounds and
 * forwards the next queued button press as a selection request. For a restored bonus,
 * GetRestoreMessages rebuilds the earlier picks from additional response values and Start replays
 * them after a delay. One shared round message context carries picks, totals and selection values
 * through all these steps.
 */
using Plugin.Common.Minigame;
using Slots.Common.Plugin;
using Evtero;
using Evtero.Scene;
using Evtero.SceneV2;
using MinigameEngine.Infrastructure.Configuration;
using MinigameEngine.Infrastructure.Enums;
using MinigameEngine.Infrastructure.Executor;
using MinigameEngine.Infrastructure.Interface;
using MinigameEngine.Infrastructure.Messaging;
using Slots.Common.Plugin.Model;
using ValvoRix.Infrastructure;
using Evtero.SceneV2.Widgets;
using System.Collections.Generic;

using System;
using Slots.Common.Utils;
using System.Linq;
using ValvoRix.Infrastructure.Helpers;



namespace Plugin.MiniGame
{
    public class MiniGame25 : MiniGamePluginV3
    {
        /// <summary>
        /// Selection state per round index, filled from restored data (round 2 eggs) or from the
        /// first ready event of each round.
        /// </summary>
        private readonly Dictionary<int, SelectionInfo> _context;
        /// <summary>
        /// Picks left before OnRoundReady switches rounds; it is decremented on every ready event.
        /// </summary>
        private int _roundSelections;
        private bool _wasJackPot;
        private const int EggCount = 4;
        private const int CarrotCount = 16;
        public MiniGame25(GameService gameService, StartParams startParams)
            : base(1, 25, gameService, startParams)
        {
            _context = new Dictionary<int, SelectionInfo>();
            // The shared context starts with five picks for the carrot round.
            _roundMessageContext = new RoundMessageOld { Picks = 5};
            _carrotBtnId = new List<string>();
            for (int i = 0; i < CarrotCount; i++ )
            {
                // Carrot button ids follow the pattern item0 to item15, so a carrot's selection
                // index equals the number in its id.
                _carrotBtnId.Add(string.Format("item{0}", i));
            }
            _eggBtnId = new List<string>();
            for (int i =0; i < EggCount; i++)
            {
                _eggBtnId.Add(string.Format("egg{0}.button", i));
            }
     }
        /// <summary>
        /// The engine must exist before restore messages are built and the first round is loaded
        /// with the shared context.
        /// </summary>
        protected override void CreateCore(BonusLevelResponse startGameMessage, MiniGameConfiguration gameConfig)
        {
            MiniGameEngine = new MiniGameOld(Scene, gameConfig, FadeElement, new UtilsService(), ResourceManager);
            if (BonusGameState == BonusState.Restored)
            {
                _customRestoreMessages = GetRestoreMessages(startGameMessage).ToList();
            }
            ((MiniGameOld)MiniGameEngine).LoadRound(_currentRoundIndex, _roundMessageContext);
        }
        /// <summary>
        /// The restore messages replayed by Start, and the round they start in.
        /// </summary>
        protected override INextRoundMessage CreateRestoreMessages(BonusLevelResponse bonusMessage)
        {
            // Rebuilding the messages also resets the current round to 1 and marks the context as
            // restoring.
            _customRestoreMessages = GetRestoreMessages(bonusMessage).ToList();
            return new MinigameEngine.Core.Messaging.NextRoundMessage(_currentRoundIndex, _roundMessageContext);
        }

        public override void Start()
        {
            // Start on the engine runs first so the round exists before the restored picks are
            // replayed.
            var oldEngine = MiniGameEngine as MiniGameOld;
            oldEngine.Start(_roundMessageContext);
            if (BonusGameState == BonusState.Restored)
            {
                // The replay is delayed and posted to the game thread's synchronization context,
                // while the code below runs at once.
                Utils.BuildDelayedAction(() =>
                {
                    if (oldEngine != null)
                    {
                        oldEngine.ProceedMessage(_customRestoreMessages); 
                    }

                }, 1000, Scene.Game.Platform.GameThreadEnvironment.SynchronizationContext);

                // The context takes totals, picks and result from the last replayed pick so live
                // play continues from there.
                if (_customRestoreMessages.Any())
                {
                    var last = (RoundMessageOld)_customRestoreMessages.Last();
                    ((RoundMessageOld)_roundMessageContext).TotalWin = last.TotalWin;
                    ((RoundMessageOld)_roundMessageContext).Picks = last.Picks;
                    ((RoundMessageOld)_roundMessageContext).Result = last.Result;
                }
                // Cleared so later messages from live play are not treated as restored.
                _roundMessageContext.IsRestore = false;
            }
        }

         /// <summary>
         /// Replays saved picks as one message per carrot icon, each lowering picks by one and
         /// adding the icon value to the running total. Example with five picks and icons 10, 0, 20
         /// and no pending jackpot choice: the first message has total 10 and four picks; the
         /// second icon is zero and not last, so it takes the first BONUS_ROUND value and the first
         /// egg index instead; the third ends with two picks left.
         /// </summary>
         protected IEnumerable<IRoundMessage> GetRestoreMessages(BonusLevelResponse bonusMessage)
        {
            var restoreMessages = new List<IRoundMessage>();
            _currentRoundIndex = 1;
            var picks = _roundMessageContext.Picks;
            var totalWin = _roundMessageContext.TotalWin;
            _wasJackPot = bonusMessage.jackpot > 0;
            var icons = bonusMessage.GetAdditionalValueList<int>("RESTORE_ICONS");
            var choises = bonusMessage.GetAdditionalValueList<int>("RESTORE_CHOISES");
            var jackPot = bonusMessage.GetAdditionalValueList<int>("BONUS_ROUND");
            var eggItems = bonusMessage.GetAdditionalValueList<int>("ADDITIONAL_ITEMS");
            var jackPotChoise = bonusMessage.GetAdditionalValue<bool>("USER_CHOISE_IN_NEW_LEWEL", false);


            // Egg picks made earlier are stored as a restored selection for round 2, which
            // OnRoundReady later passes to the egg round.
            if (eggItems != null)
            {
                var selectionInfo = new SelectionInfo(_eggBtnId.Select(x => _eggBtnId.IndexOf(x)),
                _eggBtnId);
                foreach (var item in eggItems)
                {
                    selectionInfo.Select(item, _eggBtnId[item]);
                }
                selectionInfo.IsRestored = true;
                _context.Add(2, selectionInfo);
            }
            for (int i = 0; i < icons.Count; i++)
            {
                var icon = icons[i];
                totalWin += icon;
                picks--;
                var message = new RoundMessageOld
                {
                    SelectedValue = icon,
                    Result = icon > 0 ? MessageResult.Win: MessageResult.Lose,
                    TotalWin = totalWin,
                    Picks = picks,
                };
                // A zero icon counts as a jackpot pick when it is not the last one, or when it is
                // last but the user's choice in the next level is pending.
                if (icon == 0 && (i < icons.Count - 1 || jackPotChoise))
                {
                    message.SelectedValue = jackPot.First();
                    message.TotalWin = message.TotalWin += message.SelectedValue;
                    totalWin = message.TotalWin;
                    jackPot.RemoveAt(0);
                    // Each jackpot pick consumes the next egg index and jackpot value, so their
                    // order must match the zero icons.
                    message.SetValue("restoredEggIndex", eggItems.First());
                    eggItems.RemoveAt(0);
                }
                var selectionIndex = choises[i];
                message.SelectionArgs = new CustomSelectionEventArgs(selectionIndex, _carrotBtnId[selectionIndex]);
                SetPreviousSelectionIndex(_roundMessageContext, choises[i]);
               
                restoreMessages.Add(message);
            }
            var lastItem = restoreMessages.Last();
            // A final zero icon with no pending choice means the game returned to the base game.
            if (!jackPotChoise && lastItem.SelectedValue == 0)
            {
                lastItem.Result = MessageResult.JackPotToBase;
            }
            // One extra selection is added because OnRoundReady decrements the count before
            // checking it.
            _roundSelections = picks+1;
            _roundMessageContext.IsRestore = true;
            restoreMessages.ForEach(x => 
            {
                x.IsRestore = true;
            });
            return restoreMessages;
        }
        /// <summary>
        /// Called when a round is ready; it counts down selections, switches round when they run
        /// out, on a return to base or when the bonus is closed, and then sends any queued button
        /// press.
        /// </summary>
        protected override void OnRoundReady(object sender, RoundReadyEventArgs e)
        {
            _currentRoundIndex = e.RoundIndex;
            _roundSelections--;
    
                // Only the first SelectionInfo seen for a round is kept; later ones are ignored.
                if (!_context.ContainsKey(_currentRoundIndex) && e.RoundContext != null)
                {
                    var newSelectionInfo = e.RoundContext.GetPropertyValue("SelectionInfo") as SelectionInfo;
                    if (newSelectionInfo != null)
                    {
                        _context.Add(_currentRoundIndex, newSelectionInfo);
                    }
                }

            
              if (_roundSelections <= 0 || _roundMessageContext.Result == MessageResult.JackPotToBase || BonusGameState  == BonusState.Closed)
            {
                ClearMessagesQuery();
                _currentRoundIndex = GetNextRound(_currentRoundIndex);
                _roundSelections = GetSelections(_currentRoundIndex);
                // A restored selection is passed to the next round through the context so its
                // buttons show earlier picks.
                if (_context.ContainsKey(_currentRoundIndex))
                {
                    var selectionInfo = _context[_currentRoundIndex];
                    if (selectionInfo.IsRestored)
                    {
                        _roundMessageContext.SetValue("SelectionInfo", selectionInfo);
                    }

                }
                ((MiniGameOld)MiniGameEngine).GoToRound(_currentRoundIndex, _roundMessageContext);
            }
            // Sent after any round switch, so the queued press is handled in the round now shown.
            var buttonEvent = Queue.Proceed();
            if (buttonEvent != null)
            {
                SendSelectionRequest(buttonEvent.Index);
            }
        }
        /// <summary>
        /// Edits the loaded round configuration by fixed element positions, so any change to the
        /// configuration layout shifts these paths.
        /// </summary>
        protected override void FixConfig(MiniGameConfiguration gameConfig)
        {
            var firstRoundData = gameConfig.Rounds.ElementAt(1).ExecuteSection.Elements("linkedState")
                           .ElementAt(2).Element("paralleldata").Elements("data").ElementAt(3).Element("properties");

            // The first property of that node is replaced by Touchable set to False at the front.
            var xmlTempNode = firstRoundData.Element("property");
            firstRoundData.Remove(xmlTempNode);
            var touchableNode = new XmlNode("property");
            touchableNode.AddAtrribute("name", "Touchable");
            touchableNode.AddAtrribute("value", "False");
            firstRoundData.InsertChild(touchableNode, 0);

            var secondRoundData = gameConfig.Rounds.ElementAt(2).ExecuteSection.Elements("linkedState")
           .ElementAt(1).Elements("paralleldata").ElementAt(2);
            // The first data entry is replaced by an action that counts the selected button's
            // value text up from 0 to SelectedValue over a duration of 3000.
            var xmlTempNode1 = secondRoundData.Elements("data").ElementAt(0);
            secondRoundData.Remove(xmlTempNode1);
            var newNode = new XmlNode("data");
            newNode.AddAtrribute("type", "IncrementAction");
            newNode.AddAtrribute("elementId", "{currentSelectedId}.valuetext");
            newNode.AddAtrribute("startValue", "0");
            newNode.AddAtrribute("endValue", "{SelectedValue}");
            newNode.AddAtrribute("duration", "3000");
            secondRoundData.InsertChild(newNode, 0);
           
            // A 500-duration empty action is inserted at the front of one parallel block in each
            // of the two rounds.
            var emptyElement = new XmlNode("data");
            emptyElement.AddAtrribute("type", "EmptyAction");
            emptyElement.AddAtrribute("duration", "500");
  
            var firstExecuteSection = gameConfig.Rounds.ElementAt(1).ExecuteSection;
            FixConfigSection(firstExecuteSection, emptyElement, 4, 2);

            var secondExecuteSection = gameConfig.Rounds.ElementAt(2).ExecuteSection;
            FixConfigSection(secondExecuteSection, emptyElement, 2, 3);
        }

        private void FixConfigSection(XmlNode executeSection, XmlNode emptyElement, int stateIndex, int dataIndex)
        {
            executeSection.Elements("linkedState")
                                      .ElementAt(stateIndex).Elements("paralleldata").ElementAt(dataIndex).InsertChild(emptyElement, 0);
        }
        /// <summary>
        /// Round 1 goes to 2 and round 2 returns to 1; any other round advances by one, and a
        /// closed bonus always goes to round 3.
        /// </summary>
        private int GetNextRound(int currentRoundIndex)
        {
            if (BonusGameState == BonusState.Closed)
            {
                return 3;
            }
            return currentRoundIndex != 2 ? currentRoundIndex + 1 : currentRoundIndex - 1;
        }
        /// <summary>
        /// Round 1 allows the context's remaining picks; every other round allows one.
        /// </summary>
        private int GetSelections(int currentRoundIndex)
        {
            return currentRoundIndex == 1 ? _roundMessageContext.Picks : 1;
        }
        /// <summary>
        /// Updates bonus state and win info before converting, because the conversion reads
        /// BonusGameState to add the final message.
        /// </summary>
        protected override void OnResponse(BonusLevelResponse response, int selection)
        {
            if (MiniGameEngine == null)
                return;
            BonusGameState = response.GetBonusState();
            this.UpdateWinInfo(response);
            
            ((MiniGameOld)MiniGameEngine).ProceedMessage(ConvertResponceToMessage(response, selection));
        }
        readonly List<string> _carrotBtnId;
        readonly List<string> _eggBtnId;
        private IEnumerable<IRoundMessage> _customRestoreMessages;
        private int _currentRoundIndex;
        private readonly IRoundMessage _roundMessageContext;
        /// <summary>
        /// Converts a server response into the messages for the current round, plus a final round
        /// message when the bonus is closed.
        /// </summary>
        protected override IEnumerable<IMessageCore> ConvertResponceToMessage(BonusLevelResponse response, int localSelection)
        {
            var messages = new List<IRoundMessage>();


            _roundMessageContext.SelectedValue = (int)response.levelAmount;
            _roundMessageContext.TotalWin = (int)response.amount;
            switch (_currentRoundIndex)
            { 
                case 1:
                    SetPreviousSelectionIndex(_roundMessageContext, localSelection);
                    _roundMessageContext.SelectionArgs = new CustomSelectionEventArgs(localSelection, _carrotBtnId[localSelection]);
                    // A carrot worth zero ends the carrot round as a return to base; any other
                    // value is a win.
                    _roundMessageContext.Result = _roundMessageContext.SelectedValue == 0 ? MessageResult.JackPotToBase: MessageResult.Win;
                    _roundMessageContext.Picks--;
                    messages.Add(_roundMessageContext);
                    break;
                case 2:
                    var eggRoundMessage = new RoundMessageOld
                    {
                        TotalWin = _roundMessageContext.TotalWin,
                        Result = MessageResult.FinishRound,
                        SelectedValue = _roundMessageContext.SelectedValue,
                        SelectionArgs = new CustomSelectionEventArgs(localSelection, _eggBtnId[localSelection])
                    };
                    // Once a jackpot has been seen it stays recorded for the rest of the game.
                    if (_wasJackPot == false)
                    {
                    _wasJackPot = response.jackpot > 0;
                    }
                        SetEggJackPotState(eggRoundMessage, response.jackpot > 0, localSelection);
                    messages.Add(eggRoundMessage);
                    break;
            }
              
            // The final message reveals the values of all unchosen carrots and eggs.
            if (BonusGameState == BonusState.Closed)
            {
                var finishRoundMessage = new RoundMessageOld { Result = MessageResult.FinalRound};

                finishRoundMessage.IsShare = _socialService.IsSharingEnabled();
                var carrotInfo = MiniGameEngine.GetSelectionInfo(1);
                // The pick in this response is not yet in the engine's selection info, so it is
                // added here.
                if (_currentRoundIndex == 1)
                {
                    carrotInfo.Select(localSelection, _carrotBtnId[localSelection]);
                }

                // Removing the chosen indexes leaves the values in the same order as
                // NotSelectedId; for example, values 5, 0, 7, 9 with indexes 1 and 3 chosen leave
                // 5, 7.
                var carrotValues = response.icons;
                var carrotsIndexToRemove = carrotInfo.AllSelectedIndex.OrderByDescending(x=> x).ToArray();
                //OrderByDescending(X=> X) add to avoid issue RemoveAt(index) when index > amount (count) of item
                foreach (var index in carrotsIndexToRemove)
                {
                    carrotValues.RemoveAt(index);
                }

                finishRoundMessage.SetValue("NotSelectedCarrotId", carrotInfo.NotSelectedId);
                finishRoundMessage.SetValue("NotSelectedCarrotValues", carrotValues);
                SetCarrotState(finishRoundMessage, carrotValues);

                var eggValues = response.values;
                // Falls back to the egg selection stored during restore when the engine has none
                // for round 2.
                var eggInfo = MiniGameEngine.GetSelectionInfo(2) ?? (_context.ContainsKey(2)? _context[2] : null);
                if (_currentRoundIndex == 2)
                {
                    eggInfo.Select(localSelection, _eggBtnId[localSelection]);
                }
                // Without any egg selection, every egg is treated as unselected and hinted.
                var hintIndexes = eggInfo == null ? eggValues.Select(x => eggValues.IndexOf(x)).ToList() : eggInfo.NotSelectedIndex;
                var hintIndexesKey = eggInfo == null ?  _eggBtnId : eggInfo.NotSelectedId;
                
                if (eggInfo != null)
                {
		            var eggIndexesToRemove = eggInfo.AllSelectedIndex.OrderByDescending(x => x).ToArray();
                    //OrderByDescending(X=> X) add to avoid issue RemoveAt(index) when index > amount (count) of item
                    foreach (var index in eggIndexesToRemove)
                    {
                        eggValues.RemoveAt(index);
                    }
                }
              
                finishRoundMessage.SetValue("NotSelectedEggsId", hintIndexesKey);
                finishRoundMessage.SetValue("NotSelectedEggsValues", eggValues);
                finishRoundMessage.SetValue("NotSelectedEggsIndex", hintIndexes);

                // The jackpot flag is inverted, so a chicken hint is only shown for a remaining
                // egg when no jackpot was won.
                SetEggLoseState(finishRoundMessage, eggValues, !_wasJackPot);
                

                messages.Add(finishRoundMessage);
                

                var finishFormula = BonusHelper.GetFinishFormula(response.totalWin, response.totalbet);
                _roundMessageContext.SetValue("FinishFormula", finishFormula);
                _roundMessageContext.SetValue("TotalWinResult", response.totalWin.ToCommaSeparatedString());
                // Chooses the finish state and sound by whether a jackpot was won anywhere in the
                // game.
                _roundMessageContext.SetValue("FihishState", _wasJackPot ? "win" : "lose");
                _roundMessageContext.SetValue("FinishSound", _wasJackPot ? "congratulations_chicken.ogg" : "congratulations.ogg");
            }
            return messages;
        }


        /// <summary>
        /// Unselected carrots worth zero show as a key and all others as a carrot.
        /// </summary>
        private void SetCarrotState(IRoundMessage message, IEnumerable<int> values)
        {
            var carrotState = values.Select(x => x == 0 ? "dimmed_key" : "dimmed_carrot").ToList();
            message.SetValue("CarrotState", carrotState);
        }
        /// <summary>
        /// A jackpot egg sets a state naming the chosen egg, such as select_egg2 for index 2.
        /// </summary>
        private void SetEggJackPotState(IRoundMessage message, bool isJackPot, int localSelection)
        {
            message.SetValue("EggWinState", isJackPot ? "select_chicken" : "select_carrot");
            message.SetValue("HeartsWinState", isJackPot ? string.Format("select_egg{0}", localSelection) : "select_carrot");
        }

        /// <summary>
        /// With the flag set, every egg holding the highest remaining value is marked as chicken;
        /// an empty list gives an empty state list.
        /// </summary>
        private void SetEggLoseState(IRoundMessage message, IEnumerable<int> items, bool hasJackPot)
        {
            var hintState = new List<string>();
            if (items.Any())
            {
                var eggValues = items.ToList();
                if (hasJackPot)
                {
                    var jackPot = eggValues.Max();
                    hintState = eggValues.Select(x => x == jackPot ? "dimmed_chicken" : "dimmed_carrots").ToList();
                }
                else
                {
                    hintState = eggValues.Select(x => "dimmed_carrots").ToList();
                }
            }
            message.SetValue("EggLoseState", hintState);

        }

        /// <summary>
        /// Records the latest pick's index on the message under previousSelectedIndex.
        /// </summary>
        private void SetPreviousSelectionIndex(IRoundMessage message, int index)
        {
            message.SetValue("previousSelectedIndex", index);
        }

    }
}
