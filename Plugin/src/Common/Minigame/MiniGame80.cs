/*
 * Runs a two-stage pick minigame: the first server response becomes an intro round, and every
 * later response becomes one pick on a twelve-item board. The Converter delegate holds the stage.
 * It starts at Intro and is switched to BananaKing, which updates shared counters of picks,
 * failures, gold hits and selected positions. When BonusGameState reports Closed, BananaKing
 * appends a final reveal, built by GetFinalMessage and FinalAnimation from the unpicked icons,
 * followed by a finish message. CreateRestoreMessages rebuilds a resumed game by replaying stored
 * picks through BananaKing, so the counters reach the same values as in live play.
 */
#region using

using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Evtero;
using Evtero.Scene;
using Evtero.SceneV2;
using Evtero.Actions;
using Slots.Common.Plugin;
using Slots.Common.Plugin.Model;
using MinigameEngine.Infrastructure.Messaging;
using MinigameEngine.Core.Messaging;
using BrivaRix.Common.Utils;
using Slots.Common.Utils;
using ValvoRix.Infrastructure;
using ValvoRix.Infrastructure.Helpers;

#endregion

namespace Plugin.Common.Minigame
{
    public class MiniGame80 : MiniGamePluginV3
    {
        #region consts
        /// <summary>
        /// Icon type codes, matched against each response's additionalIcons and each Icon.type.
        /// COINS_WIN also serves as index 0 in the particle and sound id patterns.
        /// </summary>
        private const int COINS_WIN = 0;
        private const int PICKS_WIN = 4;
        private const int PICKS_AND_COINS_WIN = 3;

        /// <summary>
        /// Board size, giving the ids monk_0 to monk_11.
        /// </summary>
        private const int PICKS_MAX_COUNT = 12;
        /// <summary>
        /// Gold hits needed for the win ending; with fewer, the unpicked icons are only dimmed.
        /// </summary>
        private const int GOLD_MONKEYS_COUNT = 3;

        private const string PICKS_TEXT = "PicksText";
        private const string LEVEL_AMOUNT = "LevelAmount";
        private const string TOTAL_WIN = "TotalWin";
        private const string ALL_IDs_KEY = "AllIds";
        private const string MONKS_PATTERN = "monk_{0}";
        private const string MONK_TXT_PATTERN = "monkey_txt_{0}";
        private const string GOLD_KEY = "Gold";
        private const string DIMMED_INDEXES = "DimmedIndexes";
        private const string DIMMED_STATES = "DimmedStates";
        private const string DIMMED_VALUES = "Dimmed_Values";
        private const string SHOW_BIG_WIN_ITEMS_KEY = "ShowBigWinItemsKey";
        private const string WIN_TYPE_KEY = "WinType";
        private const string WIN_BOOM_KEY = "win_boom";
        private const string WIN_TEXT_KEY = "win_txt";
        private const string FLY_PARTICLES_PATTERN = "fly_particles_{0}";
        private const string PARTY_SOUND_PATTERN = "party_sound_{0}";
        private const string ANIM_STATE = "anim";
        private const string ON_STATE = "on";
        private const string DEFAULT_STATE = "default";
        private const string SHOW_STATE = "show";
        private const string RESULT_KEY = "result";
        private const string RESULT_STATIC_MONKEY_STATE = "result_static_monkey";
        private const string BOOM_PATTERN = "boom_{0}";
        private const string RESET_PARTICLE_KEY = "ResetParticle";
        #endregion

        /// <summary>
        /// Holds the current stage. Intro swaps itself for BananaKing, and restore sets BananaKing
        /// directly, so each response is routed by how far the game has got.
        /// </summary>
        private Func<BonusLevelResponse, IEnumerable<IMessageCore>> Converter;
        
        /// <summary>
        /// Picks granted by the intro choice or by the restore data; the picks text shows this
        /// minus the failures so far.
        /// </summary>
        int _picks;
        /// <summary>
        /// Count of plain picks, where neither type code is present; it is pre-incremented before
        /// the picks text is computed.
        /// </summary>
        int _fails;
        /// <summary>
        /// Count of PICKS_WIN picks, compared with GOLD_MONKEYS_COUNT at the end.
        /// </summary>
        int _goldMonkeys;

        /// <summary>
        /// Board positions chosen so far, in order; the end screens treat every icon not in here as
        /// unpicked.
        /// </summary>
        readonly List<int> _selectedItems = new List<int>();
        
        public MiniGame80(GameService gameService, MiniGame.StartParams startParams)
            : base(1, 80, gameService, startParams)
        {
            Converter = Intro;
        }

        protected override IEnumerable<IMessageCore> ConvertResponceToMessage(BonusLevelResponse response, int localSelection)
        {
            return Converter(response);
        }

        /// <summary>
        /// Sets the stage to BananaKing before replaying, so Converter never runs Intro for a
        /// restored game. selectedItems, levelAmounts and stateItems are read by the same index, so
        /// the last two must be at least as long as the first or indexing throws.
        /// </summary>
        protected override INextRoundMessage CreateRestoreMessages(BonusLevelResponse bonusMessage)
        {
            Converter = BananaKing;
            _picks = bonusMessage.bonusMaxLevel;

            IRoundMessage originRoundMessage = GetStartBananaKingRoundMessage(bonusMessage);
            List<int> selectedItems = bonusMessage.GetAdditionalValueList<int>("USER_CHOISE_IN_NEW_LEWEL");
            List<int> levelAmounts = bonusMessage.GetAdditionalValueList<int>("RESTORE_ICONS");
            List<IEnumerable> stateItems = bonusMessage.GetAdditionalValueList<IEnumerable>("STATE_ITEMS");

            var restoreResponses = new List<BonusLevelResponse>(selectedItems.Count);
            // Running sum, so each rebuilt response carries the total so far, as live responses
            // do: level amounts 10, 0 and 25 give amounts 10, 10 and 35.
            double totalWin = 0;
            for (int i = 0; i < selectedItems.Count; i++)
            {
                totalWin += levelAmounts[i];
                restoreResponses.Add(new BonusLevelResponse
                {
                    userSelection = selectedItems[i],
                    levelAmount = levelAmounts[i],
                    amount = totalWin,
                    additionalIcons = new List<object>(stateItems[i].Cast<object>().ToList())
                });
            }
            
            // Replaying through BananaKing refills _selectedItems, _fails and _goldMonkeys; its
            // end branch also runs if BonusGameState is Closed at this point.
            foreach (BonusLevelResponse restoreResponse in restoreResponses)
            {
                RestoreMessages.AddRange(Converter(restoreResponse));
            }

            // The round is opened with the same board setup that Intro produces.
            return new NextRoundMessage(1, originRoundMessage); 
        }

        IEnumerable<IMessageCore> Intro(BonusLevelResponse response)
        {
            // The intro value at the chosen position becomes the pick count, and it must be set
            // before GetStartBananaKingRoundMessage reads it.
            _picks = response.icons[response.userSelection];
            RoundMessage roundMessage = new RoundMessage()
                                            {
                                                Result = MessageResult.Potraty,
                                                AllValues = response.icons.Cast<object>(),
                                                SelectionArgs = GetSelectionArgs(response.userSelection)
                                            };
            yield return roundMessage;

            yield return new NextRoundMessage(1, GetStartBananaKingRoundMessage(response));
            // This runs only when the caller enumerates past the last yield, so the stage switches
            // once both intro messages have been taken.
            Converter = BananaKing;
        }

        IEnumerable<IMessageCore> BananaKing(BonusLevelResponse response)
        {
            RoundMessage roundMessage = new RoundMessage();

            _selectedItems.Add(response.userSelection);

            // PICKS_WIN is tested first, so a response holding both codes counts as a gold hit.
            if (response.additionalIcons.Contains(PICKS_WIN))
            {
                roundMessage.Result = MessageResult.Win;
                // Post-increment: the first gold hit sends 0, the second 1 and the third 2.
                roundMessage.SetValue(GOLD_KEY, _goldMonkeys++);
            }
            else if (response.additionalIcons.Contains(PICKS_AND_COINS_WIN))
            {
                roundMessage.Result = MessageResult.Potraty;
                // Resets fly_particles_0 when the action runs, so that particle effect starts
                // clean.
                roundMessage.DynamicActions.Add(RESET_PARTICLE_KEY, ResetParticle(string.Format(FLY_PARTICLES_PATTERN, COINS_WIN)));
            }
            else
            {
                roundMessage.Result = MessageResult.NotWin;
                // Pre-increment: with 5 picks, the first plain pick shows 4 and the second shows
                // 3.
                roundMessage.SetValue(PICKS_TEXT, _picks - ++_fails);
                // The literal 0 gives the same id as COINS_WIN, fly_particles_0.
                roundMessage.DynamicActions.Add(RESET_PARTICLE_KEY, ResetParticle(string.Format(FLY_PARTICLES_PATTERN, 0)));
            }

            roundMessage.SetValue(LEVEL_AMOUNT, response.levelAmount);
            roundMessage.SetValue(TOTAL_WIN, response.amount);
            roundMessage.SelectionArgs = GetSelectionArgs(response.userSelection);

            yield return roundMessage;

            // Once closed, queued messages are stopped and dropped before the end sequence is
            // yielded.
            if (BonusGameState == BonusState.Closed)
            {
                StopMessagesQueue(true);
                ClearMessagesQuery();

                foreach (var finalMessage in GetFinalMessage(response))
                {
                    yield return finalMessage;
                }

                // The win type uses the same threshold GetFinalMessage uses, so the finish matches
                // the final round that was shown.
                IRoundMessage finishMessage = GetFinishMessage(response, GetFormula(response));
                finishMessage.SetValue(WIN_TYPE_KEY, _goldMonkeys >= GOLD_MONKEYS_COUNT ? "win" : "lose");

                yield return new NextRoundMessage(2, finishMessage);
            }

            yield break;
        }

        /// <summary>
        /// Builds "multiplier X bet = win" from the response. For example, totalWin 500 and
        /// totalbet 50 give the parts 10, 50 and 500 before comma formatting. A zero bet makes the
        /// double division give Infinity or NaN.
        /// </summary>
        string GetFormula(BonusLevelResponse response)
        {
            return String.Format("{0} X {1} = {2}",
                                 StringFormater.StringSeparatedByCommaFromNumber(response.totalWin / (double)response.totalbet),
                                 StringFormater.StringSeparatedByCommaFromNumber(response.totalbet),
                                 StringFormater.StringSeparatedByCommaFromNumber(response.totalWin));
        }

        /// <summary>
        /// The win branch yields two messages: the big reveal and the static result. The other
        /// branch yields one message carrying three parallel lists of unpicked positions, dim
        /// states and values, aligned by index.
        /// </summary>
        IEnumerable<IMessageCore> GetFinalMessage(BonusLevelResponse response)
        {
            if (_goldMonkeys >= GOLD_MONKEYS_COUNT)
            {
                RoundMessage finalRound = new RoundMessage(MessageResult.PossibleRetrigger);
                finalRound.DynamicActions.Add(SHOW_BIG_WIN_ITEMS_KEY, FinalAnimation(response));
                
                yield return finalRound;
                yield return new RoundMessage(MessageResult.AddMiniGameResultStatic);
            }
            else
            {
                RoundMessage finalRound = new RoundMessage(MessageResult.NotPossibleRetrigger);

                // Capacity is only a hint sized to the unpicked count; it would throw if more than
                // 12 positions had been selected.
                List<int> dimedItemsIds = new List<int>(PICKS_MAX_COUNT - _selectedItems.Count);
                List<string> dimedItemsStates = new List<string>(dimedItemsIds.Capacity);
                List<int> dimedValues = new List<int>(dimedItemsIds.Capacity);

                // Every zIcons entry must be an Icon, or Cast throws when enumerated.
                foreach (Icon icon in response.zIcons.Cast<Icon>())
                {
                    if (!_selectedItems.Contains(icon.position))
                    {
                        dimedItemsIds.Add(icon.position);
                        dimedItemsStates.Add(GetDimmedState(icon));
                        dimedValues.Add(icon.value);
                    }
                }

                finalRound.SetValue(DIMMED_INDEXES, dimedItemsIds);
                finalRound.SetValue(DIMMED_STATES, dimedItemsStates);
                finalRound.SetValue(DIMMED_VALUES, dimedValues);

                yield return finalRound;
            }

            yield break;
        }

        IRoundMessage GetStartBananaKingRoundMessage(BonusLevelResponse response)
        {
            // Reads _picks, so callers set it first.
            RoundMessage originMessage = new RoundMessage {Result = MessageResult.BonusTriggered, Picks = PICKS_MAX_COUNT};
            originMessage.SetValue(PICKS_TEXT, _picks);
            originMessage.SetValue(ALL_IDs_KEY, Enumerable.Range(0, PICKS_MAX_COUNT).Select(i => string.Format(MONKS_PATTERN, i)));
            
            return originMessage;
        }

        /// <summary>
        /// Maps an icon type to its dimmed text state: PICKS_AND_COINS_WIN gives suffix 1,
        /// PICKS_WIN gives 2, and anything else gives 0.
        /// </summary>
        string GetDimmedState(Icon item)
        {
            switch (item.type)
            {
                case PICKS_AND_COINS_WIN:
                    return "txt_dim_1";
                case PICKS_WIN:
                    return "txt_dim_2";
                default:
                    return "txt_dim_0";
            }
        }

        /// <summary>
        /// The lookup happens when the action runs, not when it is built, so it uses the scene of
        /// whichever round is current at that time.
        /// </summary>
        AbstractAction ResetParticle(string particleId)
        {
            return new FuncAction(() =>
                                      {
                                          SceneObject flyParticle = MiniGameEngine.CurrentRound.Scene.FindById<SceneObject>(particleId);
                                          foreach (var particle in flyParticle.FindByType<ParticleSceneObject>())
                                          {
                                              particle.Reset();
                                          }
                                      }, true);
        }

        /// <summary>
        /// Unlike ResetParticle, the scene lookups here happen when the action is built, during
        /// GetFinalMessage enumeration. The current round's scene must therefore already hold the
        /// boom, monkey, text, particle and sound objects.
        /// </summary>
        AbstractAction FinalAnimation(BonusLevelResponse response)
        {
            List<AbstractIntervalAction> showDimmedItemsAnim = new List<AbstractIntervalAction>();
            SceneObject scene = MiniGameEngine.CurrentRound.Scene;

            List<Icon> dimValues = response.zIcons.Cast<Icon>().Where(i => !_selectedItems.Contains(i.position)).ToList();
            // Two boom objects alternate by index parity, so one can still be playing while the
            // next item starts.
            SceneObject[] booms = {scene.BFSearch<SceneObject>(string.Format(BOOM_PATTERN, 0)), scene.BFSearch<SceneObject>(string.Format(BOOM_PATTERN, 1))};
            // Step timings derive from the length of the boom show state: each item waits 0.4 of
            // it, and each flight takes 0.6.
            float boomAnimDuration = booms[0].StateMachine.FindStateById(SHOW_STATE).EnterAction.Duration;
            
            for (int i = 0; i < dimValues.Count; i++)
            {
                // Copy of the loop variable for the lambdas to capture; a for variable is shared
                // across iterations and would read dimValues.Count by the time the actions run.
                int index = i;
                var item = scene.FindById<SceneObject>(string.Format(MONKS_PATTERN, dimValues[index].position));
                var txtItem = scene.FindById<SceneObject>(string.Format(MONK_TXT_PATTERN, dimValues[index].position));

                // For each item: reset the boom, write the value, move the boom onto the text,
                // switch the monkey and text to their result states, play the boom, then wait.
                showDimmedItemsAnim.Add(new SequenceAction(
                                            new FuncAction(() => booms[index % 2].PostStateMachineEvent(DEFAULT_STATE), true),
                                            new FuncAction(() => SetItemText(txtItem, dimValues[index].value.ToCommaSeparatedString()), true),
                                            new FuncAction(() => ActionHelpers.Move(booms[index % 2], txtItem, 0, null), true),
                                            new FuncAction(() => item.PostStateMachineEvent(RESULT_STATIC_MONKEY_STATE), true),
                                            new FuncAction(() => txtItem.PostStateMachineEvent(GetWinState(dimValues[index])), true),
                                            new FuncAction(() => booms[index % 2].PostStateMachineEvent(SHOW_STATE), true),
                                            new EmptyAction().WithDuration(boomAnimDuration * 0.4f)));
            }

            SequenceAction boomsAnim = new SequenceAction(showDimmedItemsAnim);
            
            SceneObject winBoom = scene.FindById<SceneObject>(WIN_BOOM_KEY);
            TextSceneObject winText = scene.FindById<TextSceneObject>(WIN_TEXT_KEY);

            SceneObject[] particles = new[]
                                          {
                                              scene.FindById<SceneObject>(string.Format(FLY_PARTICLES_PATTERN, COINS_WIN)),
                                              scene.FindById<SceneObject>(string.Format(FLY_PARTICLES_PATTERN, 1))
                                          };
            SceneObject[] flySounds = new[]
                                          {
                                              scene.FindById<SceneObject>(string.Format(PARTY_SOUND_PATTERN, COINS_WIN)),
                                              scene.FindById<SceneObject>(string.Format(PARTY_SOUND_PATTERN, 1))
                                          };

            float flyAnimDuration = boomAnimDuration * 0.6f;
            // Starts low enough that the last flight reaches response.amount. For example, amount
            // 1000 with unpicked values 100, 200 and 300 starts at 400 and then shows 500, 700 and
            // 1000.
            double total = response.amount - dimValues.Sum(i => i.value);

            List<AbstractIntervalAction> flyAnims = new List<AbstractIntervalAction>();
            // Each pass handles two items, because i is also advanced in the body; the second item
            // flies half a flight later, using the other particle and sound. With three items, the
            // first pass covers 0 and 1, and the second covers 2 with an empty partner.
            for (int i = 0; i < dimValues.Count; i++)
            {
                // total += runs as the argument is built, so each animation keeps its own running
                // figure.
                AbstractIntervalAction particleAnim = GetParticleAnimation(particles[i % 2],
                                                                           flySounds[i % 2], 
                                                                           scene.FindById<SceneObject>(string.Format(MONK_TXT_PATTERN, dimValues[i].position)), 
                                                                           winBoom,
                                                                           winText,
                                                                           flyAnimDuration, 
                                                                           total += dimValues[i].value);
                AbstractIntervalAction nextParticleAnim;
                if (++i >= dimValues.Count)
                {
                    nextParticleAnim = new EmptyAction();
                }
                else
                {
                    nextParticleAnim = new SequenceAction(new EmptyAction().WithDuration(flyAnimDuration * 0.5f),
                                                          GetParticleAnimation(particles[i % 2],
                                                                               flySounds[i % 2],
                                                                               scene.FindById<SceneObject>(string.Format(MONK_TXT_PATTERN, dimValues[i].position)),
                                                                               winBoom,
                                                                               winText,
                                                                               flyAnimDuration,
                                                                               total += dimValues[i].value));
                }

                flyAnims.Add(new ParallelAction(particleAnim, nextParticleAnim));
            }
            
            SequenceAction flyAnim = new SequenceAction(flyAnims);

            // The flights start halfway through the boom sequence and then run beside it.
            return new ParallelAction(boomsAnim, 
                                      new SequenceAction(new EmptyAction().WithDuration(boomsAnim.Duration / 2), 
                                                         flyAnim));
        }

        /// <summary>
        /// Moves a particle linearly from an item to the total-win object over 0.75 of the given
        /// duration with its sound on. It then switches both off, resets the particle systems,
        /// replays the total's show state by passing through default, and writes the new sum.
        /// </summary>
        static AbstractIntervalAction GetParticleAnimation(SceneObject particle, 
                                                    SceneObject flySound, 
                                                    SceneObject item, 
                                                    SceneObject totalWin,
                                                    TextSceneObject totalWinText,
                                                    float itemAnimDuration, 
                                                    double totalWinSum)
        {
            return new SequenceAction(
                                      new FuncAction(() => particle.PostStateMachineEvent(ANIM_STATE), true),
                                      new FuncAction(() => flySound.PostStateMachineEvent(ON_STATE), true),

                                      new MoveFromToObjectAction(particle, item, totalWin)
                                          .WithInterpolateFunction((a, b, c) => a + (b - a) * c)
                                          .WithDuration(itemAnimDuration * 0.75f),
                                      new FuncAction(() => particle.PostStateMachineEvent(DEFAULT_STATE), true),
                                      new FuncAction(() => flySound.PostStateMachineEvent(DEFAULT_STATE), true),
                                      new FuncAction(() =>
                                                         {
                                                             foreach (var p in particle.FindByType<ParticleSceneObject>())
                                                             {
                                                                 p.Reset();
                                                             }
                                                         }, true),
                                      new FuncAction(() => totalWin.PostStateMachineEvent(DEFAULT_STATE), true),
                                      new FuncAction(() => totalWin.PostStateMachineEvent(SHOW_STATE), true),
                                      new FuncAction(() => totalWinText.Text = totalWinSum.ToCommaSeparatedString(), true));
        }

        /// <summary>
        /// Same type mapping as GetDimmedState, used for the revealed result state.
        /// </summary>
        string GetWinState(Icon item)
        {
            switch (item.type)
            {
                case PICKS_AND_COINS_WIN:
                    return "txt_result_1";
                case PICKS_WIN:
                    return "txt_result_2";
                default:
                    return "txt_result_0";
            }
        }

        /// <summary>
        /// Writes the text to every TextSceneObject with id result found under the item.
        /// </summary>
        void SetItemText(SceneObject item, string text)
        {
            foreach (var resultText in item.FindAllById<TextSceneObject>(RESULT_KEY))
            {
                resultText.Text = text;
            }
        }
    }
}
