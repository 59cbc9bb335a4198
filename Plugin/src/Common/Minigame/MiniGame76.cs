/*
 * Runs a two-phase pick bonus: an intro pick sets the number of lives, then a garden phase turns
 * each server response into a step or a miss until the bonus closes. ConvertResponceToMessage
 * forwards every response to _converter. That handler starts as Intro and becomes Garden once the
 * intro has been enumerated or a session is restored. Garden keeps the step, miss and picked-item
 * counters that drive the heart index, the background animations, the dimming of unpicked items
 * and the final win type. Restoring replays the saved picks through Garden so those counters are
 * rebuilt in order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ValvoRix.Infrastructure;
using ValvoRix.Infrastructure.Helpers;
using MinigameEngine.Core;
using MinigameEngine.Core.Messaging;
using MinigameEngine.Infrastructure.Messaging;
using Evtero;
using Evtero.Actions;
using Evtero.Scene;
using Evtero.SceneV2;
using Slots.Common.Plugin;
using Slots.Common.Plugin.Model;
using XLog;

namespace Plugin.Common.Minigame
{
    public class MiniGame76 : MiniGamePluginV3 
    {
        /// <summary>
        /// Holds the handler for the next response, which changes from Intro to Garden, so the same
        /// override serves both phases.
        /// </summary>
        private Func<BonusLevelResponse, IEnumerable<IMessageCore>> _converter;
        private const int StepCount = 9;
        private const string StepValueKey = "StepValue";
        private const string BgAnimIndexKey = "BgAnimIndex";
        private const string HeartIndexKey = "HeartIndex";
        private const string WinTypeKey = "WinType";
        private const string ItemPattern = "item_{0}";
        private const string DimWinState = "dim_win";
        private const string DimLoseState = "dim_lose";
        private const string SimStatesKey = "DimStates";
        private const string DimItemsKey = "DimItems";
        private const string LivesKey = "Lives";
        private const string StepIndexesKey = "StepIndexes";
        private const string StepValuesKey = "StepValues";        
        private const string LoseState = "lose";
        private const string WinState = "win";
        private const string ResetParticleKey = "ResetParticle";
        private const string ParticleWinKey = "particle_win";
        private const string ParticleLoseKey = "particle_lose";

        private int _lives;                              //количество жизней, реальное
        /// <summary>
        /// Misses counted in the garden phase, subtracted from _lives to give the heart to update.
        /// </summary>
        private int _fails;
        private int _step;                               //значение по которому определяется кол-во шагов
        /// <summary>
        /// Index of the next background animation; it advances only on the steps listed in
        /// StepAnims, so steps 3, 5 and 8 get indexes 0, 1 and 2.
        /// </summary>
        private int _stepAnimIndex;
        private bool IsShowStepAnim
        {
            get { return Array.IndexOf(StepAnims, _step) >= 0; }
        }
        private bool IsBigWin
        {
            // Reaching StepCount steps, for example on the ninth successful pick, counts as the
            // win ending; anything fewer ends as a loss.
            get { return _step >= StepCount; }
        }
        private string WinType
        {
            get { return IsBigWin ? WinState : LoseState; }
        }

        private readonly List<int> _selectedItems = new List<int>(14);
        private static readonly int[] StepAnims = new[] { 3, 5, 8 };

        public MiniGame76(GameService gameService, Plugin.MiniGame.StartParams startParams) : base(1, 76, gameService, startParams)
        {
            _converter = Intro;
            _stepAnimIndex = 0;
        }

        protected override IEnumerable<IMessageCore> ConvertResponceToMessage(BonusLevelResponse response, int localSelection)
        {
            return _converter(response);
        }

        protected override INextRoundMessage CreateRestoreMessages(BonusLevelResponse bonusMessage)
        {
            // Garden is set first because the replay below runs through _converter.
            _converter = Garden;
            if (bonusMessage.bonusRound == 0)
            {
                // Round 0 means only the intro pick has been made, so lives come from the intro
                // icons and there is nothing to replay.
                _lives = bonusMessage.icons[bonusMessage.userSelection];
                return new NextRoundMessage(1, GetStartGardenMessage(bonusMessage));
            }

            var numberOfItem = bonusMessage.GetAdditionalValue<int>("NUMBER_OF_ROOM", 0);
            _lives = bonusMessage.GetAdditionalValueList<int>("FAILS")[numberOfItem];
            // Built before the replay, from the saved response's values and the lives just read.
            var lastMessage = GetStartGardenMessage(bonusMessage);
            // Pairs each saved pick position with its value into a one-value response, the shape
            // Garden reads; Zip stops at the end of the shorter list.
            var messages = bonusMessage.icons.Zip(bonusMessage.additionalIcons, (s, v) => new {Selection = s, Value = (int)v})
                .Select(x => new BonusLevelResponse
                {
                    userSelection = x.Selection,
                    values = new List<int> { x.Value }
                });
            // Replaying rebuilds _step, _fails, _selectedItems and _stepAnimIndex as if the picks
            // had been made live.
            foreach (var message in messages)
                RestoreMessages.AddRange(_converter(message));
            return new NextRoundMessage(1, lastMessage);
        }

        private IEnumerable<IMessageCore> Intro(BonusLevelResponse response)
        {
            _lives = response.icons[response.userSelection];
            yield return new RoundMessage
            {
                AllValues = response.icons.Cast<object>(),
                SelectionArgs = GetSelectionArgs(response.userSelection), 
                Result = MessageResult.DataReady
            };
            yield return new NextRoundMessage(1, GetStartGardenMessage(response));
            // Runs only after the caller has enumerated past the second yield, because the
            // iterator is lazy.
            _converter = Garden;
        }

        private IEnumerable<IMessageCore> Garden(BonusLevelResponse response)
        {
            var message = new RoundMessage();
            _selectedItems.Add(response.userSelection);
            // A positive first value is a successful step; zero or less is a miss.
            if (response.values.First() > 0)
            {
                message.Result = MessageResult.DataReady;
                _step++;
                message.SetValue(StepValueKey, _step);
                message.SetValue(BgAnimIndexKey, IsShowStepAnim ? new[] {_stepAnimIndex++} : Enumerable.Empty<int>());
                message.DynamicActions.Add(ResetParticleKey, ResetParticle(ParticleWinKey));
            }
            else
            {
                message.Result = MessageResult.Custom1;
                _fails++;
                // With 3 lives, the first miss sends 2 and the second sends 1.
                message.SetValue(HeartIndexKey, _lives - _fails);
                message.DynamicActions.Add(ResetParticleKey, ResetParticle(ParticleLoseKey));
            }
            message.SelectionArgs = GetSelectionArgs(response.userSelection);
            yield return message;
            // Once the server has closed the bonus, queued messages are stopped and cleared so the
            // ending follows this pick.
            if (BonusGameState == ValvoRix.Infrastructure.BonusState.Closed)
            {
                StopMessagesQueue(true);
                ClearMessagesQuery();

                // Only a losing ending reveals the unpicked items.
                if (!IsBigWin)
                    yield return GetFinalMessage(response);

                var mes = GetFinishMessage(response, GetFormula(response));
                mes.SetValue(WinTypeKey, WinType);
                yield return new NextRoundMessage(2, mes);
            }
        }

        private AbstractAction ResetParticle(string particleId)
        {
            return new FuncAction(() => {
                // The scene is looked up when the action runs, not when it is created, and every
                // particle under the object with that id is reset.
                foreach (var parent in MiniGameEngine.CurrentRound.Scene.FindById<SceneObject>((FastString)particleId).FindByType<ParticleSceneObject>())
                    parent.Reset();
            }, true);
        }

        private IMessageCore GetFinalMessage(BonusLevelResponse response)
        {
            var states = new List<string>();
            var items = new List<string>();
            // Items and states are filled together, so they match by index.
            foreach (Icon zIcon in response.zIcons)
                if (!_selectedItems.Contains(zIcon.position))
                {
                    items.Add(string.Format(ItemPattern, zIcon.position));
                    states.Add(zIcon.value > 0 ? DimWinState : DimLoseState);
                }
            var message = new RoundMessage
            {
                Result = MessageResult.Custom2
            };
            message.SetValue(SimStatesKey, states);
            message.SetValue(DimItemsKey, items);
            return message; 
        }

        private IRoundMessage GetStartGardenMessage(BonusLevelResponse response)
        {
            // Values are sorted ascending and paired with indexes 0 to count minus one.
            var orderedList = response.values.OrderBy(x => x).ToList();
            var picks = Enumerable.Range(0, orderedList.Count);
            var message = new RoundMessage
            {
                Result = MessageResult.Custom3
            };
            // Allows nine steps plus one pick per life, so 3 lives give 12 picks.
            message.Picks = _lives + StepCount;
            message.SetValue(LivesKey, _lives - 2);
            message.SetValue(StepIndexesKey, picks);
            message.SetValue(StepValuesKey, orderedList);
            return message;
        }

        private string GetFormula(BonusLevelResponse response)
        {
            // The multiplier is totalWin divided by totalbet as a double, so a win of 500 on a bet
            // of 100 gives 5.
            return string.Format("{0} X {1} = {2}", StringFormater.StringSeparatedByCommaFromNumber(response.totalWin / (double)response.totalbet), 
                    StringFormater.StringSeparatedByCommaFromNumber(response.totalbet), StringFormater.StringSeparatedByCommaFromNumber(response.totalWin));
        }
    }
}
