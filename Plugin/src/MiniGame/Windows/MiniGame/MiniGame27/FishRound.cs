/*
 * Plays one pick-based round of the fish mini game: each pick moves a light and a hole from the
 * previous item to the chosen one, then updates the total win and dims the remaining fish after a
 * zero-value pick. Reveals are not run directly but queued on m_queueAnimationManager, and the
 * executor states run the configured reveal with the light motion passed in as the lightAnim
 * runtime action. Restore lowers the total by what the saved picks won and requeues each pick, so
 * the total counts back up. m_prevSelection and the reused hole action carry state from one pick
 * to the next.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ValvoRix.Infrastructure.Helpers;
using ValvoRix.Infrastructure.Sound;
using Evtero;
using Evtero.Actions;
using Evtero.Content;
using Evtero.Events;
using Evtero.Scene;
using Evtero.SceneV2;
using Evtero.SceneV2.Resource;
using Evtero.States;
using Plugin;
using Plugin.Common;
using Plugin.Common.Minigame.SmartMiniGameV2;
using Plugin.MiniGame;
using Slots.Common;
using Slots.Common.Plugin;
using Slots.Common.Plugin.Model;
using XLog;

// ReSharper disable once CheckNamespace
namespace MiniGame.Windows.MiniGame.MiniGame27
{
    public class FishRound : RoundWithPicks
    {
        private const string Round1Path = "bonus/round1/";

        /// <summary>
        /// -1 means no earlier pick, and GetCorrectLightActions then starts the light at the
        /// current item instead of moving it.
        /// </summary>
        private int m_prevSelection = -1;
        private SceneObject m_light;

        private EmptyAction actionStartFinishAntimation;
        private ActionActivator activatorStartFinishAntimation;
        private EmptyAction actionOnFinishAnimationCompleted;
        private ActionActivator activatorOnFinishAnimationCompleted;

        private ActionActivator m_actvr;
        private SequenceAction m_abstractIntervalAction;
        /// <summary>
        /// Created on the first pick and reused after that; only its duration and endpoints change
        /// from pick to pick.
        /// </summary>
        private InterpolateAction<Vector2D> m_holeAction;

        /// <summary>
        /// Kept in fields so the Done handler can detach the value handler, and itself, after a
        /// single run.
        /// </summary>
        private Action holeDelegateDone;
        private Action<Vector2D> holeDelegateValueChanged;

        public FishRound(SlotsGame game, string path, XmlNode config, int roundId = 1) :
            base(game, path, config, roundId)
        { }


        public override void Create(IContentManager contentManager, BonusLevelResponse response, ISoundManager soundManager, StartParams startParams)
        {
            base.Create(contentManager, response, soundManager, startParams);
            
            m_light = m_scene.FindById<SceneObject>("light");

            // GetCorrectLightActions later casts the first of these actions to a sequence of an
            // interpolation and a discrete step, so the loaded animation must have that shape or
            // the casts throw.
            var actions = m_contentManager.Load<ActionsResource>(Round1Path + "lightMove.anim");
            new SceneBuilder(m_game, m_contentManager).LoadActions(m_light, actions);

            // Puts the light in its default state before any pick is made.
            m_light.StateMachine.PostEvent(new ParamEvent<FastString>("default"));
        }
        public override void StartSelectedAnimation(int selection, BonusLevelResponse response, bool isMinigameFinished = false)
        {
            var amount = response.levelAmount;

            // On the final pick, touch is turned off for the round right away, before the
            // animations below are queued.
            if (isMinigameFinished)
            {
                SetRoundTouchable(false);
            }

            var sceneObject = m_scene.FindById<SceneObject>("loseAnim");
            var state = sceneObject.StateMachine.FindStateById("loseAnim_state");
            // Queued on m_queueAnimationManager together with the loseAnim_state enter action;
            // both lists are fresh copies of response.icons.
            m_queueAnimationManager.AddToQueue(
                () => StartSelectedAnimation(response.icons.ToList(), response.icons.ToList(), selection, amount, response.amount),
                state.EnterAction);

            if (isMinigameFinished)
            {
                // Queued after the reveal, so the finish animation follows it in queue order.
                m_queueAnimationManager.AddToQueue(() => StartFinishAntimation(selection, response));
            }
        }
        private void StartSelectedAnimation(List<int> icons, List<int> allicons, int selection, double amount, double totalAmount)
        {
            // A positive amount uses executor context 4 and lowers the pick counter by one. Zero
            // or less takes the else branch, which uses context 0 and leaves the counter
            // unchanged.
            if (amount > 0)
            {
                m_items[selection].Enable = false;
                m_picksAvailable--;
                SetPicksCounter(m_picksAvailable);

                var args = m_configReader.executorContexts[4].GetParameters(selection, amount);
                // The second executor parameter becomes the last icon, formatted by
                // StringSeparatedByCommaFromNumber. Restore passes a list that grows by one icon
                // per replay, so there the last icon is the value of the pick being replayed.
                args[1] = icons.Last().StringSeparatedByCommaFromNumber();
                var actionLight = GetCorrectLightActions(m_prevSelection, selection, allicons, amount, totalAmount);

                actionLight.Done += () => SoundManager.Play("item_showdown");
                m_light.StateMachine.PostEvent(new ParamEvent<FastString>("show"));

                // The light motion goes to the executor as the lightAnim runtime action; an entry
                // left by an earlier pick is replaced, so this pick's path is used.
                if (!m_configReader.executorContexts[4].RuntimeActions.ContainsKey("lightAnim"))
                {
                    m_configReader.executorContexts[4].RuntimeActions.Add("lightAnim", actionLight);
                }
                else
                {
                    m_configReader.executorContexts[4].RuntimeActions["lightAnim"] = actionLight;
                }
                m_executorStates.Execute(Scene, m_configReader.executorContexts[4].MethodName, args, m_configReader.executorContexts[4].RuntimeActions);
            }
            else
            {
                m_items[selection].Enable = false;

                var args = m_configReader.executorContexts[0].GetParameters(selection, amount);
                // The handler detaches itself on the first ExecuteEnded and then runs
                // OnFinishAnimationCompleted.
                m_executorStates.OnExecuteEnded += MExecutorStatesOnOnExecuteEnded;
                var actionLight = GetCorrectLightActions(m_prevSelection, selection, allicons, amount, totalAmount);
                actionLight.Done += () => SoundManager.Play("item_goldfish_swim");
                m_light.StateMachine.PostEvent(new ParamEvent<FastString>("show"));
                if (!m_configReader.executorContexts[0].RuntimeActions.ContainsKey("lightAnim"))
                {
                    m_configReader.executorContexts[0].RuntimeActions.Add("lightAnim", actionLight);
                }
                m_executorStates.Execute(Scene, m_configReader.executorContexts[0].MethodName, args, m_configReader.executorContexts[0].RuntimeActions);

                SoundManager.Play("item_goldfish_showdown");
            }
            // Stored so that the next pick's light starts from this item.
            m_prevSelection = selection;
        }
        protected override void OnRoundItemSelected(int selection = -1)
        {
            Log.Debug(string.Format("FakePicksAvailable {0}", FakePicksAvailable));
            // A negative selection, which is the default, is ignored. An accepted item becomes
            // untouchable at once, so it cannot be picked twice.
            if (selection >= 0 && FakePicksAvailable >= 0)
            {
                m_selectedItemIndexes.Add(selection);
                GetItemByIndex(selection).IsTouchable = false;
                FireRoundItemSelected(selection);
                SoundManager.Play("item_click");
            }
        }
        private ParallelAction GetCorrectLightActions(int prevSelection, int curSelection, List<int> icons, double amount, double totalAmount)
        {
            // The first action on the light must be a sequence whose child 0 interpolates the
            // position and whose child 1 sets it in one step; other types make these casts throw.
            var act = (SequenceAction)m_light.Actions.Values.First();
            var a = (InterpolateAction<Vector2D>)act.ChildActions[0].Item2;
            var d = (DiscreteAction<Vector2D>)act.ChildActions[1].Item2;
            // With no earlier pick, start and end are both the current placeholder, so the light
            // appears without moving. Example: a first pick of 3 goes from item3_placeholder to
            // item3_placeholder, and a following pick of 5 moves from item3_placeholder to
            // item5_placeholder.
            var prev = GetPlaceHolderPosition(prevSelection < 0 ? curSelection : prevSelection);
            var cur = GetPlaceHolderPosition(curSelection);
            a.StartValue = prev;
            a.EndValue = cur;
            d.StartValue = cur;
            var hole = m_scene.FindById<SceneObject>("hole");

            // The hole follows the light with the same duration and the same endpoints.
            if (m_holeAction == null)
            {
                m_holeAction = new InterpolateAction<Vector2D>().WithParameters(a.Duration, prev, cur, Vector2D.LinearInterpolation);
            }
            else
            {
                m_holeAction.Duration = a.Duration;
                m_holeAction.StartValue = prev;
                m_holeAction.EndValue = cur;
            }
            // A new value handler is attached on every call; the Done handler below detaches it
            // once the move ends.
            holeDelegateValueChanged = d2 =>
                {
                    hole.Model.Position = d2;
                };
            m_holeAction.ValueChange += holeDelegateValueChanged;
            holeDelegateDone = () =>
            {
                // Prevent memory leak
                m_holeAction.ValueChange -= holeDelegateValueChanged;
                hole.StateMachine.PostEvent(new ParamEvent<FastString>("default"));
                // Only amount is set on this new response, which carries totalAmount into the
                // displayed total win.
                var response = new BonusLevelResponse();
                response.amount = totalAmount;
                UpdateTotalWin(response);
                // On a zero amount, the remaining fish are dimmed after the hole arrives.
                if (amount == 0)
                {
                    SetDimmedFish(icons, curSelection);
                }
                m_holeAction.Done -= holeDelegateDone;
            };
            m_holeAction.Done += holeDelegateDone;
            hole.StateMachine.PostEvent(new ParamEvent<FastString>("show"));
            // The light sequence and the hole move run together; the caller stores the result as
            // lightAnim for the executor.
            return new ParallelAction(act, m_holeAction);
        }

        private Vector2D GetPlaceHolderPosition(int selection)
        {
            // Only a negative current selection can reach this branch, because
            // GetCorrectLightActions replaces a negative previous selection with the current one.
            // It returns the fixed position 40, 40.
            if (selection < 0)
            {
                return new Vector2D(40.0f, 40.0f);
            }

            var placeHolderId = string.Format("item{0}_placeholder", selection);
            return m_scene.FindById<SceneObject>(FastString.Make(placeHolderId)).Model.Position;
        }

        protected override RoundItem CreateRoundItem(int i)
        {
            var roundItem = base.CreateRoundItem(i);
            // Items start untouchable; the last step that Restore queues makes the items not
            // already chosen touchable again.
            roundItem.IsTouchable = false;

            return roundItem;
        }

        private void SetDimmedFish(List<int> icons, int userSelection)
        {
            Log.Debug("Response selection: " + userSelection);
            // Walks the icons by index and assumes that m_items has at least icons.Count entries.
            for (var i = 0; i < icons.Count; i++)
            {
                var item = m_items[i];
                var icon = icons[i];

                var shineArea = item.Container.FindById<SceneObject>("shineArea");
                if (shineArea != null)
                {
                    shineArea.Visible = false;
                }

                // A zero icon the player did not pick is the gold fish, as the log below names it.
                // In rounds 1 and 2 it is replaced by a dimmed gold fish scene and skips the
                // numeric dimming.
                if (icon == 0 && userSelection != i)
                {
                    if (RoundId == 1 || RoundId == 2)
                    {
                        Log.Debug("Gold fish index: " + i);
                        var sceneBuilder = new SceneBuilder(Game, m_contentManager);
                        
                        var container = m_scene.FindById<SceneObject>(string.Format("item{0}", i));
                        SceneResource res;
                        if (RoundId == 1)
                        {
                            res = m_contentManager.Load<SceneResource>("bonus/round1/goldFishDimmedScene");
                        }
                        else
                        {
                            res = m_contentManager.Load<SceneResource>("bonus/round2/goldenFishDimmedScene");
                        }
                        var dimmedFish = sceneBuilder.BuildSceneObject<SceneObject>("root", res);

                        var drawOrder = container.DrawOrder;
                        // Starts at the container's draw order, but is set to the hole's draw
                        // order further down, and that is the value it keeps.
                        dimmedFish.DrawOrder = drawOrder;
                        // The Contains check stops the same object from being added twice.
                        if (!m_scene.Components.All.Contains(dimmedFish))
                        {
                            m_scene.AddChild(dimmedFish);
                        }

                        // The event name carries the item index, for example item4 when i is 4.
                        dimmedFish.StateMachine.PostEvent(new ParamEvent<FastString>(string.Format("item{0}", i)));
                        
                        container.SetVisibility(false);

                        var hole = m_scene.FindById<SceneObject>(FastString.Make("hole"));
                        dimmedFish.DrawOrder = hole.DrawOrder;
                        hole.SetVisibility(false);

                        continue;
                    }
                }
                // Only items that are still enabled get a number and the dimmed state; picked
                // items were disabled in StartSelectedAnimation.
                if (item.Enable)
                {
                    item.NumberText = icons[i];
                    item.SetState("dimmed");
                }
            }
            HideLightHoleResources();
        }

        private void HideLightHoleResources()
        {
            // Builds another root from the round-specific dimmed scene, this time for the light,
            // then hides both the light and the hole. Any RoundId other than 1 loads the round 2
            // resource.
            var sceneBuilder = new SceneBuilder(Game, m_contentManager);
            SceneResource res;
            if (RoundId == 1)
            {
                res = m_contentManager.Load<SceneResource>("bonus/round1/goldFishDimmedScene");
            }
            else
            {
                res = m_contentManager.Load<SceneResource>("bonus/round2/goldenFishDimmedScene");
            }
            var dimmedLignt = sceneBuilder.BuildSceneObject<SceneObject>("root", res);
            
            var drawOrder = m_light.DrawOrder;
            dimmedLignt.DrawOrder = drawOrder;
            if (!m_scene.Components.All.Contains(dimmedLignt))
            {
                m_scene.AddChild(dimmedLignt);
            }
            m_light.SetVisibility(false);

            var hole = m_scene.FindById<SceneObject>(FastString.Make("hole"));
            dimmedLignt.DrawOrder = hole.DrawOrder;
            hole.SetVisibility(false);
        }

        public override void StartFinishAntimation(int selection, BonusLevelResponse response)
        {
            // An empty action with Duration 3000 serves as a delay; when it is done,
            // OnFinishAnimationCompleted runs.
            actionOnFinishAnimationCompleted = new EmptyAction
                {
                    Duration = 3000
                };

            activatorOnFinishAnimationCompleted = new ActionActivator(m_game)
                {
                    Action = actionOnFinishAnimationCompleted
                };

            actionOnFinishAnimationCompleted.Done += OnFinishAnimationCompleted;
            activatorOnFinishAnimationCompleted.Start();
            base.StartFinishAntimation(selection, response);
            // Uses the full list of response icons, so every unpicked enabled item shows its
            // value.
            SetDimmedFish(response.icons.ToList(), selection);

            // The dimmed object is looked up by id and hidden only if it is found.
            var dimmedFish = m_scene.FindById<SceneObject>("dimmed");
            if (dimmedFish != null)
            {
                dimmedFish.StateMachine.PostEvent(new ParamEvent<FastString>("hide"));
            }
        }
        private void MExecutorStatesOnOnExecuteEnded(object sender, SMEditor.App.AutoGenerate.ExecuteArgs executeArgs)
        {
            // Detaching first means each subscription yields exactly one completion, even if
            // ExecuteEnded fires again.
            m_executorStates.OnExecuteEnded -= MExecutorStatesOnOnExecuteEnded;
            OnFinishAnimationCompleted();
        }
        public override void Restore(BonusLevelResponse mBonusStartGameMessage)
        {
            var listIcons = new List<object>();
            var restoreIcons = new List<object>();
            // When this flag is set, icons come from response.icons in pick order (bonusIcons[c]).
            // Otherwise RESTORE_ICONS is indexed by item (bonusIcons[selectedIndex]).
            var useRoundCntr = mBonusStartGameMessage.GetAdditionalValue("USER_CHOISE_IN_NEW_LEWEL", false);
            
            var bonusIcons = useRoundCntr ? mBonusStartGameMessage.icons.ToList() 
                                         : mBonusStartGameMessage.GetAdditionalValueList<int>("RESTORE_ICONS");

            var choises = mBonusStartGameMessage.userChoices.ToList();
            // The counter at the start of the replay is the BONUS_ROUND value plus the number of
            // picks that will be replayed.
            var picksCount = mBonusStartGameMessage.GetAdditionalValue<int>("BONUS_ROUND") + choises.Count;

            var winAmount = mBonusStartGameMessage.amount;
            // The displayed total starts below the saved amount by what the restored picks won,
            // and the replays count it back up. Example without the flag: amount 100, choices 2
            // and 5, RESTORE_ICONS 0,10,20,30,40,50 subtract 20 + 50, so the total starts at 30
            // and the replays bring it to 50, then 100.
            if (bonusIcons.Any())
            {
                if (useRoundCntr)
                {
                    winAmount -= bonusIcons.Sum();
                }
                else
                {
                    double summ = 0;
                    foreach (int usr in choises)
                    {
                        summ += bonusIcons[usr];
                    }
                    winAmount -= summ;
                }
            }

            var response = new BonusLevelResponse();
            response.amount = winAmount;
            UpdateTotalWin(response);

            // Without the flag, one more pick is taken off the counter; BONUS_ROUND 3 with two
            // choices gives 5 - 1 = 4.
            if (!useRoundCntr)
            {
                picksCount--;
            }

            foreach (int usr in choises)
            {
                m_items[usr].IsTouchable = false;
            }
            SetPicksCounter(picksCount);

            var count = choises.Count;
            // sum is shared by every queued closure and grows in queue order, which gives each
            // replay its running total.
            var sum = winAmount;
            for (var c = 0; c < count; c++)
            {
                int selectedIndex = (int)choises[c];
                var icon = useRoundCntr ? bonusIcons[c] : bonusIcons[selectedIndex];
                restoreIcons.Add(selectedIndex);
                var sceneObject = m_scene.FindById<SceneObject>("loseAnim");
                var state = sceneObject.StateMachine.FindStateById("loseAnim_state");
                
                m_queueAnimationManager.AddToQueue(
                    () =>
                    {
                        // listIcons grows by one icon per replay, so its last icon belongs to this
                        // pick. picksCount is shown first, then lowered for the next replay.
                        var amount = double.Parse(icon.ToString());
                        sum += amount;
                        SetPicksCounter(picksCount);
                        listIcons.Add(icon);
                        StartSelectedAnimation(listIcons.Cast<int>().ToList(), bonusIcons.ToList(), selectedIndex, amount, sum);
                        picksCount--;
                    }, state.EnterAction);

                // A zero icon also queues the finish animation directly after its replay.
                if (int.Parse(icon.ToString()) == 0)
                {
                    m_queueAnimationManager.AddToQueue(() => StartFinishAntimation(selectedIndex, mBonusStartGameMessage));
                }

                // After the last replay, every item that was not chosen becomes touchable again.
                if (c == count - 1)
                {
                    m_queueAnimationManager.AddToQueue(
                        () =>
                        {
                            for (var i = 0; i < m_items.Count; i++)
                            {
                                m_items[i].IsTouchable = !choises.Cast<int>().ToList().Contains(i);
                            }
                        });
                }
            }
        }
        public override void Dispose()
        {
            // Each activator or action still held is ended and its field set to null before base
            // disposal, so a second Dispose skips it.
            if (m_actvr != null)
            {
                m_actvr.End();
                m_actvr = null;
            }
            if (activatorStartFinishAntimation != null)
            {
                actionStartFinishAntimation.End();
                actionStartFinishAntimation = null;
            }
            if (activatorOnFinishAnimationCompleted != null)
            {
                activatorOnFinishAnimationCompleted.End();
                activatorOnFinishAnimationCompleted = null;
            }
            if (activatorOnFinishAnimationCompleted != null)
            {
                activatorOnFinishAnimationCompleted.End();
                activatorOnFinishAnimationCompleted = null;
            }
            if (activatorStartFinishAntimation != null)
            {
                activatorStartFinishAntimation.End();
                activatorStartFinishAntimation = null;
            }
            if (m_abstractIntervalAction != null)
            {
                m_abstractIntervalAction.End();
                m_abstractIntervalAction = null;
            }
            if (m_holeAction != null)
            {
                m_holeAction.End();
                m_holeAction = null;
            }
            base.Dispose();
        }
    }
}
