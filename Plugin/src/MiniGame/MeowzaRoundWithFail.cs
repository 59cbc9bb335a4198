/*
 * Runs a pick round where each pick is either a win or a loss, and losses are limited by a fail
 * count taken from the server response. Picks are queued on the animation queue so they play one
 * after another. Wins run the first executor context and update the total. Losses run the second
 * context while a shared mouse object flies from the picked cat's placeholder into the next mouse
 * slot. On restore, past picks are replayed through the same queue, and finishing dims and reveals
 * the unpicked items.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Plugin.Common;
using Plugin.Common.Minigame.SmartMiniGameV2;
using Evtero;
using Evtero.Actions;
using Evtero.Content;
using Evtero.Events;
using Evtero.Scene;
using Slots.Common;
using Slots.Common.Plugin.Model;

namespace Plugin.MiniGame
{
    class MeowzaRoundWithFail : Round
    {
        /// <summary>
        /// Shared by the position and scale interpolations so the mouse moves and resizes in step.
        /// </summary>
        const float FlyActionDuration = 600.0f;
        // How long the last win stays on screen before the game finishes, as in the other pick games.
        public const double WAIN_ANIM_TIME = 2000;

        const string TotalAmountTextName = "totalwin_txt";
        const string MouseObjectName = "mouse";
        const string FailsTextName = "fails_txt";
        const string FailsContainerName = "fails";
        const string FailAdditionalValueKey = "FAILS";
        const string NumberOfRoomAdditionalValueKey = "NUMBER_OF_ROOM";

        const string ItemWinStateName = "win";

        /// <summary>
        /// Formatted with the pick index, e.g. pick 3 gives "item3_placeholder".
        /// </summary>
        const string CatPlaceholderPattern = "item{0}_placeholder";
        /// <summary>
        /// Formatted with the fail count and the fail's index, e.g. failCount 3 and the second loss
        /// give "m3_1". The slot layout therefore depends on how many fails are allowed.
        /// </summary>
        const string MousePlaceholderPattern = "m{0}_{1}";
        const string MouseAnimationName = "flying_mouse";

        const string DefaultItemStateName   = "up";
        const string DimmedWinStateName    = "dim";
        const string DimmedLoseStateName   = "dim_lose";

        /// <summary>
        /// Number of losses queued so far; each loss takes the current value as its slot index.
        /// </summary>
        private int failIndex;
        SceneObject mouse;
        /// <summary>
        /// Losses allowed in this round. When the loss with index failCount - 1 plays, the round
        /// stops taking input.
        /// </summary>
        int failCount;

        protected readonly System.Globalization.CultureInfo DefaultCulture = System.Globalization.CultureInfo.InvariantCulture;

        public MeowzaRoundWithFail(SlotsGame game, string path, XmlNode config) : base(game, path, config, 1, ConfigReaderType.RoundWithFail)
        {
        }

        public override void Create(IContentManager contentManager, BonusLevelResponse response, ValvoRix.Infrastructure.Sound.ISoundManager soundManager, StartParams startParams)
        {
            base.Create(contentManager, response, soundManager, startParams);
            SetCorrectFailState(response, startParams);
            // The total display starts at zero and is raised by the win executor.
            Scene.FindById<TextSceneObject>(TotalAmountTextName).TextLineRenderer.Text = "0";
            mouse = Scene.FindById<SceneObject>(MouseObjectName);
        }

        /// <summary>
        /// A fresh start reads the fail count from the icon at the user's selection, and a restore
        /// reads it from the additional values. If icons is missing or too short, failCount stays 0
        /// and nothing is shown.
        /// </summary>
        private void SetCorrectFailState(BonusLevelResponse response, StartParams startParams)
        {
            if (response.icons == null || response.icons.Count <= response.userSelection)
            {
                return;
            }
            var failsText = Scene.FindById<TextSceneObject>(FailsTextName);

            failCount = !startParams.IsRestored ? response.icons[response.userSelection] : DetectRestoredSelectedValue(response);

            if (failsText != null)
            {
                failsText.TextLineRenderer.Text = failCount.ToString(DefaultCulture);
            }

            var failsContainer = Scene.FindById<SceneObject>(FailsContainerName);
            if (failsContainer == null || failsContainer.StateMachine == null) return;
            // The state id is the count followed by the container name, e.g. failCount 2 looks up
            // "2fails". A missing container or state is skipped silently.
            var state = failsContainer.StateMachine.FindStateById(FastString.Make(failCount + FailsContainerName));
            if (state == null) return;
            failsContainer.StateMachine.PostEvent(new ParamEvent<FastString>(state.Id));
        }

        /// <summary>
        /// Replays past picks: icons holds item indexes and additionalIcons the win of each pick,
        /// so additionalIcons must be at least as long. The amount accumulates, e.g. [50, 0, 20]
        /// gives picks with amounts 50, 50 and 70. These play as win, loss and win, because the
        /// second pick's value is 0.
        /// </summary>
        public override void Restore(BonusLevelResponse mBonusStartGameMessage)
        {
            if (mBonusStartGameMessage.additionalIcons == null || mBonusStartGameMessage.icons == null)
            {
                return;
            }

            // Input is off during the replay and is restored only for unpicked items once the last
            // replayed action is done.
            SetRoundTouchable(false);
            AbstractIntervalAction action = null;
            // Recorded so SetNonSelectedItemsTouchable can tell picked items from unpicked ones.
            m_selectedItemIndexes.AddRange(mBonusStartGameMessage.icons);

            int baseAmount = 0;

            for (int i = 0; i < mBonusStartGameMessage.icons.Count; i++)
            {
                baseAmount += (int)mBonusStartGameMessage.additionalIcons[i];
                var response = new BonusLevelResponse()
                {
                    amount = baseAmount,
                    values = new List<int> {(int) mBonusStartGameMessage.additionalIcons[i]}
                };
                // Finished is passed as false, so the replay never triggers the finish animation.
                action = AddToQueue(mBonusStartGameMessage.icons[i], response, false);
            }

            // With an empty icons list no action exists, so nothing re-enables the items here.
            if (action != null)
            {
                Utils.SubscribeFireOnceEvent(
                    a => action.Done += a,
                    a => action.Done -= a,
                    SetNonSelectedItemsTouchable);
            }
        }

        private void SetNonSelectedItemsTouchable()
        {
            foreach (var item in m_items.Where((p, index) => !m_selectedItemIndexes.Contains(index)).ToArray())
            {   
                item.IsTouchable = true;
            }
        }

        /// <summary>
        /// Returns the FAILS entry at position NUMBER_OF_ROOM, e.g. FAILS [3, 2, 1] with
        /// NUMBER_OF_ROOM 1 gives 2. It returns 0 when either value is missing or the index is out
        /// of range.
        /// </summary>
        private int DetectRestoredSelectedValue(BonusLevelResponse response)
        {
            var result = 0;
            var failValues = response.GetAdditionalValueList<int>(FailAdditionalValueKey);
            if (response.additionalValues != null 
                && failValues != null 
                && response.additionalValues.ContainsKey(NumberOfRoomAdditionalValueKey))
            {
                var failValuesIndex = Convert.ToInt32(response.additionalValues[NumberOfRoomAdditionalValueKey]);
                if (failValues.Count > failValuesIndex 
                    && failValuesIndex >= 0)
                {
                    result = Convert.ToInt32(failValues[failValuesIndex]);
                }
            }
            return result;
        }

        public override void StartSelectedAnimation(int selection, BonusLevelResponse response, bool isMinigameFinished = false)
        {
            AddToQueue(selection, response, isMinigameFinished);
        }

        /// <summary>
        /// The item is disabled first, so it cannot be picked again and is skipped when unpicked
        /// items are dimmed. A pick counts as a win only when both the amount and the first value
        /// are positive. Otherwise, including an amount of 0, it plays as a loss. The returned
        /// action's Done marks the end of this pick's animation.
        /// </summary>
        AbstractIntervalAction AddToQueue(int selection, BonusLevelResponse response, bool isMinigameFinished = false)
        {
            m_items[selection].Enable = false;
            AbstractIntervalAction result;
            if (response.amount > 0 && response.values != null && response.values.Count > 0 && response.values[0] > 0)
            {
                result = StartWinAnimation(selection, response, isMinigameFinished);
            }
            else
            {
                result = StartLoseAnimation(selection, response, isMinigameFinished);
            }

            return result;
        }

        AbstractIntervalAction StartWinAnimation(int selection, BonusLevelResponse response, bool isMinigameFinished)
        {
            // The enter action of the picked item's "win" state serves as the completion signal
            // for this win.
            var lastAction = Scene.FindById<SceneObject>(string.Format(m_configReader.ItemPattern, selection)).StateMachine.FindStateById(FastString.Make(ItemWinStateName)).EnterAction;

            if (isMinigameFinished)
            {
                // On the final pick, the finish step is queued only after the win state has
                // played, so it lands behind anything already queued.
                Utils.SubscribeFireOnceEvent(a => lastAction.Done += a,
                a => lastAction.Done -= a, () =>
                {
                    m_queueAnimationManager.AddToQueue(() =>
                    {
                        StartFinishAntimation(selection, response);
                    });
                });
            }

            m_queueAnimationManager.AddToQueue(() =>
            {
                // Queued work can run after the round is destroyed, so it bails out then.
                if (IsDestroyed) return;
                //executor contexts for win, execute
                var context = m_configReader.executorContexts[0];
                var parameters = context.GetParameters(selection, response.values[0]);
                // Slot 3 of the executor parameters is overwritten with the running total
                // formatted by StringFormater.
                parameters[3] = Plugin.Common.StringFormater.StringSeparatedByCommaFromNumber(response.amount);

                m_items[selection].NumberText = response.values[0];

                m_executorStates.Execute(Scene, context.MethodName, parameters, context.RuntimeActions);
                SoundManager.Play("item_win", false, false);
            }, ActionType.ExecuterMachine);

            return lastAction;
        }

        AbstractIntervalAction StartLoseAnimation(int selection, BonusLevelResponse response, bool isMinigameFinished)
        {
            // The index is captured before incrementing because the queued callback runs later.
            // Two quick losses therefore keep slots 0 and 1.
            var currentFailIndex = failIndex;
            failIndex++;

            // The empty action has no animation of its own and is started by the activator when
            // the loss executor ends. Its Done therefore marks the end of this loss and is what
            // the finish step and Restore wait on.
            var action = new EmptyAction();
            var actvr = new ActionActivator(m_game, action);

            if (isMinigameFinished)
            {
                Utils.SubscribeFireOnceEvent(a => action.Done += a,
                a => action.Done -= a, () =>
                {
                    m_queueAnimationManager.AddToQueue(() =>
                    {
                        StartFinishAntimation(selection, response);
                    });
                });
            }

            m_queueAnimationManager.AddToQueue(() =>
            {
                StartLoseExecutor(selection, currentFailIndex, actvr);
            }, action);

            return action;
        }

        /// <summary>
        /// Builds the mouse flight for this loss and stores it as a runtime action of the loss
        /// context before executing that context. This lets the executor play the flight.
        /// </summary>
        private void StartLoseExecutor(int selection, int currentFailIndex, ActionActivator actvr)
        {
            if (IsDestroyed) return;
            if (currentFailIndex == failCount - 1)
            {
                SetRoundTouchable(false);
            }

            var context = m_configReader.executorContexts[1];
            var parameters = context.GetParameters(selection, 0);
            // Slot 2 becomes the context's lose text formatted with this fail's index.
            parameters[2] = string.Format(context[2].Lose, currentFailIndex);
            var placeholderFrom = Scene.FindById<SceneObject>(string.Format(CatPlaceholderPattern, selection));
            var placeholderTo = Scene.FindById<SceneObject>(string.Format(MousePlaceholderPattern, failCount, currentFailIndex));
            var flyingAction = CreateMouseAction(placeholderFrom, placeholderTo);
            AppendFlyingAnimation(1, MouseAnimationName, flyingAction);

            // Starts the completion action when the executor reports it has ended.
            EventHandler<SMEditor.App.AutoGenerate.ExecuteArgs> executorDoneDelegate = (a, b) =>
            {
                actvr.Start();
            };

            // The end handler is removed as soon as the completion action begins, so a later
            // executor end cannot start it again. It is attached before Execute, so an end raised
            // during the call is still caught.
            Utils.SubscribeFireOnceEvent(a => actvr.Action.Beginning += a,
                a => actvr.Action.Beginning -= a,
                (() =>
                {
                    m_executorStates.OnExecuteEnded -= executorDoneDelegate;
                }));

            m_executorStates.OnExecuteEnded += executorDoneDelegate;
            m_executorStates.Execute(Scene, context.MethodName, parameters, context.RuntimeActions);
            SoundManager.Play("item_lose", false, false);
        }

        AbstractIntervalAction CreateMouseAction(SceneObject from, SceneObject to)
        {
            // Each scale is the placeholder size divided by the mouse size, so the mouse covers
            // the placeholder. For example, a 100x80 placeholder and a 50x40 mouse give (2, 2).
            // The end scale is also multiplied by the target's own scale.
            var startScale = new Vector2D((float)from.Model.Size.Width / mouse.Model.Size.Width,
                (float)from.Model.Size.Height / mouse.Model.Size.Height);

            var endScale = new Vector2D((float)to.Model.Size.Width / mouse.Model.Size.Width,
                (float)to.Model.Size.Height / mouse.Model.Size.Height) * to.Model.Scale;

            var flyAction = new InterpolateAction<Vector2D>().WithParameters(
                    FlyActionDuration,
                    from.Model.Position,
                    to.Model.Position,
                    Vector2D.LinearInterpolation);

            var scaleAction = new InterpolateAction<Vector2D>().WithParameters(
                FlyActionDuration,
                startScale,
                endScale,
                Vector2D.LinearInterpolation);

            scaleAction.ValueChange += (v) => mouse.Model.Scale = v;
            flyAction.ValueChange += (v) => mouse.Model.Position = v;

            var flyActionGroup = new ParallelAction(flyAction, scaleAction);

            // One mouse object is reused for every flight: each flight moves it to the start and
            // shows it when it begins, then hides it when done.
            Utils.SubscribeFireOnceEvent(a => flyActionGroup.Beginning += a,
            a => flyActionGroup.Beginning -= a, (() =>
            {
                mouse.Model.Position = from.Model.Position;
                mouse.Model.Scale = startScale;
                mouse.Visible = true;
            }));

            Utils.SubscribeFireOnceEvent(a => flyActionGroup.Done += a,
            a => flyActionGroup.Done -= a, (() =>
            {
                mouse.Visible = false;
            }));

            return flyActionGroup;
        }

        /// <summary>
        /// Adds the action under the given name or replaces the one stored for an earlier loss, so
        /// the context always holds the latest flight.
        /// </summary>
        void AppendFlyingAnimation(int contextIndex, string flyingAmination, AbstractAction abstractIntervalAction)
        {
            if (!m_configReader.executorContexts[contextIndex].RuntimeActions.ContainsKey(flyingAmination))
            {
                m_configReader.executorContexts[contextIndex].RuntimeActions.Add(flyingAmination, abstractIntervalAction);
            }
            else
            {
                m_configReader.executorContexts[contextIndex].RuntimeActions[flyingAmination] = abstractIntervalAction;
            }
        }

        /// <summary>
        /// Dimming happens at once, and the round reports completion right away rather than waiting
        /// for the state changes to play.
        /// </summary>
        public override void StartFinishAntimation(int selection, BonusLevelResponse response)
        {
            ShowNonSelectedItemsAsDimmed(response, DefaultItemStateName, DimmedWinStateName, DimmedLoseStateName);
            OnFinishAnimationCompleted();
        }

        /// <summary>
        /// Only items still enabled, meaning unpicked, are revealed with their zIcons value.
        /// Positive values use the win dim state and others the lose dim state. zIcons needs an
        /// entry for every item, and if it is null nothing is revealed.
        /// </summary>
        protected override void ShowNonSelectedItemsAsDimmed(BonusLevelResponse response, string defaultStateName, string winStateName, string loseStateName)
        {
            if (response.zIcons == null) return;
            var icons = response.zIcons.Cast<Icon>().ToArray();
            for (int i = 0; i < m_items.Count; i++)
            {
                if (!m_items[i].Enable) continue;
                m_items[i].NumberText = icons[i].value;
                m_items[i].SetState(icons[i].value > 0 ? winStateName : loseStateName);
            }
        }
    }
}
