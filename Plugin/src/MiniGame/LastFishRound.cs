/*
 * Runs the last pick round of a bonus minigame, in which a light spot and a hole marker slide from
 * the previously picked placeholder to the newly picked one. Create loads the light's move
 * animation and keeps its sequence. Each pick then retargets that sequence and a matching hole
 * interpolation, joins them in a parallel action, and hands it to the configured executor as the
 * "lightAnim" runtime action. Picks go through the queue animation manager, and each time the
 * light sequence completes, one ActionActivator is taken from a shared FIFO and started. Restore
 * rebuilds the win total and replays saved picks through the same path.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Evtero;
using Evtero.Actions;
using Evtero.Content;
using Evtero.Events;
using Evtero.Scene;
using Evtero.States;
using Plugin.Common;
using Plugin.Common.Minigame;
using Plugin.Common.Minigame.SmartMiniGameV2;
using Slots.Common;
using Slots.Common.Plugin.Model;

namespace Plugin.MiniGame
{
    using ValvoRix.Infrastructure.Helpers;
    using ValvoRix.Infrastructure.Sound;
    using Evtero.SceneV2;
    using Evtero.SceneV2.Resource;

    internal class LastFishRound : RoundWithNCoice
    {
        /// <summary>
        /// Folder prefix for the light move animation that Create loads.
        /// </summary>
        private const string Round3Path = "bonus/round3/";


        /// <summary>
        /// Index of the last picked item; -1 until the first pick, so the first move starts and
        /// ends on the same placeholder.
        /// </summary>
        private int prevSelection = -1;
        private ActionActivator m_actvr;

        private SceneObject m_light;


        /// <summary>
        /// One activator is enqueued for each queued pick, live or restored; each completion of the
        /// light sequence dequeues and starts the oldest one.
        /// </summary>
        private Queue<ActionActivator> _activators = new Queue<ActionActivator>();

        /// <summary>
        /// Cast in Create from the light's first loaded action. GetCorrectLightActions expects
        /// child 0 to be a Vector2D interpolation and child 1 a discrete Vector2D action.
        /// </summary>
        private SequenceAction m_abstractIntervalAction;
        /// <summary>
        /// Rebuilt on every pick so that the light sequence and the hole move run together.
        /// </summary>
        private ParallelAction m_lightWithHoleAction;
        private InterpolateAction<Vector2D> m_holeMoveAction;
        /// <summary>
        /// Handlers are kept in fields so the lambdas can unsubscribe themselves once they have
        /// run.
        /// </summary>
        private Action<Vector2D> m_PositionChanged;
        private Action m_MoveActionDone;
        private Action m_onFinishRoundDone;

        public LastFishRound(SlotsGame game, string path, XmlNode config, int n, int roundId = 3) : base(game, path, config, n, roundId)
        {
        }

        public override void Create(IContentManager contentManager, BonusLevelResponse response, ISoundManager soundManager, StartParams startParams)
        {
            base.Create(contentManager, response, soundManager, startParams);
            m_light = m_scene.FindById<SceneObject>("light");

            // The actions must be loaded onto the light before First() is called below, or there
            // is no action to take.
            ActionsResource actions = m_contentManager.Load<ActionsResource>(Round3Path + "lightMove.anim", null);
            new SceneBuilder(m_game, m_contentManager).LoadActions(m_light, actions);
            m_light.StateMachine.PostEvent(new ParamEvent<FastString>(FastString.Make("default")));

            m_abstractIntervalAction = (SequenceAction)m_light.Actions.Values.First();
        }

        /// <summary>
        /// Order matters here. GetCorrectLightActions must run before "lightAnim" is registered,
        /// because it builds m_lightWithHoleAction. prevSelection is updated last, so that this
        /// pick's move starts from the previous pick.
        /// </summary>
        protected void StartSelectedAnimation(int selection, double amount, double totalAmount, List<int> icons)
        {
            m_picksAvailable--;
            SetPicksCounter(m_picksAvailable);

            // Disabled items are the ones StartFinishAntimation leaves undimmed.
            m_items[selection].Enable = false;

            var paramsForFrameAction = m_configReader.executorContexts[0].GetParameters(selection, amount);
            // Parameter 1 becomes the latest icon value, formatted with comma separators; icons
            // must be non-empty, since Last throws on an empty list.
            paramsForFrameAction[1] = StringFormater.StringSeparatedByCommaFromNumber(icons.Last());

            GetCorrectLightActions(prevSelection, selection, amount, totalAmount);
            m_abstractIntervalAction.Done += m_abstractIntervalAction_Done;

            m_light.StateMachine.PostEvent(new ParamEvent<FastString>(FastString.Make("show")));

            // Add on the first pick and overwrite on later ones, so the key always holds the
            // current pick's action; a second Add would throw on the duplicate key.
            if (!m_configReader.executorContexts[0].RuntimeActions.ContainsKey("lightAnim"))
                m_configReader.executorContexts[0].RuntimeActions.Add("lightAnim", m_lightWithHoleAction);
            else
                m_configReader.executorContexts[0].RuntimeActions["lightAnim"] = m_lightWithHoleAction;


            // Both Done handlers are one-shot and subscribed again on every pick.
            m_abstractIntervalAction.Done += MAbstractIntervalActionOnDone;
            m_executorStates.Execute(Scene, m_configReader.executorContexts[0].MethodName, paramsForFrameAction, m_configReader.executorContexts[0].RuntimeActions, null);

            prevSelection = selection;
        }

        /// <summary>
        /// Removes itself first so the sound plays once per completed sequence.
        /// </summary>
        private void m_abstractIntervalAction_Done()
        {
            m_abstractIntervalAction.Done -= m_abstractIntervalAction_Done;
            SoundManager.Play("item_showdown");
        }

        /// <summary>
        /// One-shot handler; if the queue is empty, nothing is started.
        /// </summary>
        private void MAbstractIntervalActionOnDone()
        {
            m_abstractIntervalAction.Done -= MAbstractIntervalActionOnDone;

            if (_activators.Any())
            {
                _activators.Dequeue().Start();
            }
        }

        /// <summary>
        /// Retargets the shared light sequence for a move from one placeholder to another. For
        /// example, prev=-1 and cur=2 gives start = end = the item2 placeholder position, while
        /// prev=2 and cur=5 goes from item2 to item5. A new hole interpolation uses the same
        /// duration and endpoints with linear interpolation, so the hole tracks the light.
        /// </summary>
        private void GetCorrectLightActions(int prevSelection, int curSelection, double amount, double totalAmount)
        {
            var vectorAction = (InterpolateAction<Vector2D>)m_abstractIntervalAction.ChildActions[0].Item2;
            var putAction = (DiscreteAction<Vector2D>)m_abstractIntervalAction.ChildActions[1].Item2;

            var startPosition = GetPlaceHolderPosition(prevSelection < 0 ? curSelection: prevSelection);
            var endPosition = GetPlaceHolderPosition(curSelection);

            vectorAction.StartValue = startPosition;
            vectorAction.EndValue = endPosition;

            // The discrete step places the light at the destination at the end of the sequence.
            putAction.StartValue = endPosition;

            var hole = m_scene.FindById<SceneObject>("hole");
            var holeMoveAction = new InterpolateAction<Vector2D>().WithParameters(vectorAction.Duration, startPosition, endPosition, Vector2D.LinearInterpolation);
            // This replaces the previous pick's handler, so only the newest hole action writes the
            // position.
            m_PositionChanged = (d) => { hole.Model.Position = d; };

            holeMoveAction.ValueChange += m_PositionChanged;
            // When the hole arrives, both handlers are removed, the hole returns to "default", and
            // the win total is updated with totalAmount. The displayed total therefore changes
            // only at the end of the move.
            m_MoveActionDone = () =>
            {
                holeMoveAction.ValueChange -= m_PositionChanged;
                holeMoveAction.Done -= m_MoveActionDone;

                hole.StateMachine.PostEvent(new ParamEvent<FastString>(FastString.Make("default")));


                var minigameResult = new BonusLevelResponse();
                minigameResult.amount = totalAmount;
                UpdateTotalWin(minigameResult);

            };
            holeMoveAction.Done += m_MoveActionDone;
            // The hole is shown right away, before the combined action runs.
            hole.StateMachine.PostEvent(new ParamEvent<FastString>(FastString.Make("show")));
            m_lightWithHoleAction = new ParallelAction(m_abstractIntervalAction, holeMoveAction);
        }

        /// <summary>
        /// A negative selection returns the fixed point (40,40). Otherwise it reads
        /// "item{n}_placeholder", for example "item3_placeholder", which must exist in the scene.
        /// </summary>
        private Vector2D GetPlaceHolderPosition(int selection)
        {
            if (selection < 0)
            {
                return new Vector2D(40, 40);
            }

            var placeHolderName = $"item{selection}_placeholder";
            var item = m_scene.FindById<SceneObject>(placeHolderName);
            return item.Model.Position;
        }

        protected override void StartSelectedAnimation(int selection, BonusLevelResponse response, ActionActivator actvr)
        {
            // levelAmount becomes this pick's amount and amount the running total; the icons are
            // copied into a new list.
            StartSelectedAnimation(selection, response.levelAmount, response.amount, response.icons.ToList());
        }

        /// <summary>
        /// The round is locked before anything is queued when this is the last response. The pick
        /// is queued with an EmptyAction whose activator goes onto the FIFO. The finish animation
        /// is queued after the pick, so it plays only once the pick's animation has run.
        /// </summary>
        public override void StartSelectedAnimation(int selection, BonusLevelResponse response,  bool isMinigameFinished = false)
        {
            if (isMinigameFinished)
            {
                SetRoundTouchable(false);
            }

            var act = new EmptyAction();
            var actvr = new ActionActivator(base.Game, act);
            _activators.Enqueue(actvr);
            m_queueAnimationManager.AddToQueue(() => StartSelectedAnimation(selection, response, m_actvr), act);

            if (isMinigameFinished)
            {
                m_queueAnimationManager.AddToQueue(() => StartFinishAntimation(selection, response));
            }
        }

        /// <summary>
        /// For each icon index, the item shows its icon value, and items still enabled (never
        /// picked) are dimmed. icons.Count must not exceed the item count. Completion is reported
        /// through the "fakeAnim_state" enter action.
        /// </summary>
        public override void StartFinishAntimation(int selection, BonusLevelResponse response)
        {
            for (var i = 0; i < response.icons.Count; i++)
            {
                var item = m_items[i];
                item.NumberText = response.icons[i];
                if (item.Enable)
                {
                    item.SetState("dimmed");
                }
            }
            var ben = m_scene.FindById<SceneObject>("dimmed");
            if (ben != null)
                ben.StateMachine.PostEvent(new ParamEvent<FastString>(FastString.Make("hide")));


            m_light.StateMachine.PostEvent(new ParamEvent<FastString>(FastString.Make("default")));

            var fakeAnim = m_scene.FindById<SceneObject>("fakeAnim");
            var state = fakeAnim.StateMachine.FindStateById(FastString.Make("fakeAnim_state"));

            // One-shot handler; it is subscribed before the event is posted so it is attached when
            // the enter action starts.
            m_onFinishRoundDone = () =>
            {
                state.EnterAction.Done -= m_onFinishRoundDone;
                OnFinishAnimationCompleted();
            };
            state.EnterAction.Done += m_onFinishRoundDone;


            fakeAnim.StateMachine.PostEvent(new ParamEvent<FastString>(FastString.Make("fakeAnim_state")));

            HideLightHoleResources();
        }

        /// <summary>
        /// Items without a "shineArea" child are skipped.
        /// </summary>
        private void HideLightHoleResources()
        {
            for (var i = 0; i < m_items.Count; i++)
            {
                var item = m_items[i];
                var shineArea = item.Container.FindById<SceneObject>("shineArea");
                if (shineArea != null)
                {
                    shineArea.Visible = false;
                }
            }
        }

        protected override void OnRoundItemSelected(int selection = -1)
        {
            base.OnRoundItemSelected(selection);
            SoundManager.Play("item_click");
        }

        /// <summary>
        /// The flag picks the value source. When true, icons holds the values in pick order;
        /// otherwise RESTORE_ICONS holds values by item index. The start total is amount minus the
        /// replayed values, so the replay adds them back. Example: amount 500, flag false,
        /// RESTORE_ICONS [100,0,200], choices [0,2]: sum = 500-300 = 200, then the replay gives 300
        /// and 500.
        /// </summary>
        public override void Restore(BonusLevelResponse mBonusStartGameMessage)
        {
            var listIcons = new List<int>();
            var selectedIndexes = new List<int>();

            var selectAmount = mBonusStartGameMessage.GetAdditionalValue("USER_CHOISE_IN_NEW_LEWEL", false);

            var list = selectAmount ? mBonusStartGameMessage.icons.ToList() : mBonusStartGameMessage.GetAdditionalValueList<int>("RESTORE_ICONS");

            var selected =  mBonusStartGameMessage.userChoices.ToList();
            // Counter = remaining BONUS_ROUND value plus the picks already made; one fewer when
            // the flag is false.
            var picksCount = mBonusStartGameMessage.GetAdditionalValue("BONUS_ROUND", 0) + selected.Count;
            var sum = mBonusStartGameMessage.amount;

            if (list.Any())
            {
                if (selectAmount)
                {
                    sum -= list.Sum();
                }
                else
                {
                    double amount = 0;
                    foreach (int index in selected)
                    {
                        amount += list[index];
                    }
                    sum -= amount;
                }
            }

            var minigameResult = new BonusLevelResponse();
            minigameResult.amount = sum;
            UpdateTotalWin(minigameResult);

            if (!selectAmount)
                picksCount--;

            foreach (int s in selected)
            {
                m_items[s].IsTouchable = false;
            }
            SetPicksCounter(picksCount);

            var numOfClicked = selected.Count;

            for (var i = 0; i < m_items.Count; i++)
            {
                m_items[i].IsTouchable = !selected.Contains(i);
            }

            // Each saved pick is replayed through the queue, using the "loseAnim_state" enter
            // action as its queue action and activator.
            for (int i = 0; i < numOfClicked; i++)
            {
                int itemAmount;
                var selectedIndex = (int)selected[i];
                if (selectAmount)
                {
                    // With the flag set, values are read by pick order (i), not by item index.
                    itemAmount = list[i];
                }
                else
                {
                    itemAmount = list[selectedIndex];
                }
                selectedIndexes.Add(selectedIndex);
                var state = m_scene.FindById<SceneObject>("loseAnim").StateMachine.FindStateById(FastString.Make("loseAnim_state"));
                var act = new ActionActivator(Game, state.EnterAction);

                _activators.Enqueue(act);
                m_queueAnimationManager.AddToQueue(() =>
                {
                    // Runs when dequeued, so sum and listIcons grow in pick order. The list copy's
                    // last value is this pick's value, which StartSelectedAnimation writes into
                    // parameter 1.
                    sum += itemAmount;
                    SetPicksCounter(picksCount);
                    listIcons.Add(itemAmount);
                    StartSelectedAnimation(selectedIndex, itemAmount, sum, listIcons.ToList());
                    picksCount--;
                }, state.EnterAction);

                // A zero-valued pick queues the finish animation right after that pick's replay.
                if (int.Parse(itemAmount.ToString()) == 0)
                {

                    m_queueAnimationManager.AddToQueue(() => StartFinishAntimation(selectedIndex, mBonusStartGameMessage));
                }
            }
        }

        /// <summary>
        /// Each resource is ended or cleared and then nulled, so a second Dispose skips what is
        /// already released before base cleanup runs.
        /// </summary>
        public override void Dispose()
        {
            if (m_actvr != null)
            {
                m_actvr.End();
                m_actvr = null;
            }
            if (m_abstractIntervalAction != null)
            {
                m_abstractIntervalAction.End();
                m_abstractIntervalAction = null;
            }
            if (_activators != null)
            {
                _activators.Clear();
                _activators = null;
            }
            if (m_lightWithHoleAction != null)
            {
                m_lightWithHoleAction.End();
                m_lightWithHoleAction = null;
            }
            if (m_holeMoveAction != null)
            {
                m_holeMoveAction.End();
                m_holeMoveAction = null;
            }
            base.Dispose();
        }
    }
}
