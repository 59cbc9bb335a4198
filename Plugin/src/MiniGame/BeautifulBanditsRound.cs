/*
 * Runs a pick round in which each pick either wins, flying a coin from the picked item to the next
 * step marker, or loses, flying a star to a placeholder and advancing a row of girl states. Create
 * collects the numbered step and blink objects and labels the steps with the response amounts.
 * Each StartSelectedAnimation then stops the pick's blinking, and AddActionToQueue queues the win
 * or lose animation, whose executor run uses the flight action stored under a runtime key. The
 * shared counters winIndex and failIndex pick the next step and fail state: filling every step
 * sets IsWon, and the third fail disables touch. Restore replays stored picks through the same
 * queueing path, and the finish animation either shows a timed winner overlay or dims the unpicked
 * items.
 */
namespace Plugin.MiniGame
{
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using ValvoRix.Infrastructure.Sound;

	using Evtero;
	using Evtero.Actions;
	using Evtero.Content;
	using Evtero.Events;
	using Evtero.Scene;
	using Evtero.SceneV2;
	using Evtero.SceneV2.Resource;
	using Evtero.States;

	using Plugin.Common;
	using Plugin.Common.Minigame.SmartMiniGameV2;

	using Slots.Common;
	using Slots.Common.Plugin.Model;
	
	using StringFormater = Plugin.Common.StringFormater;

	public class BeautifulBanditsRound : Round
	{
		/// <summary>
		/// Length of both the coin and the star flights, passed to each InterpolateAction built in
		/// this class.
		/// </summary>
		private const float FlyActionDuration = 300f;
		/// <summary>
		/// The lose animation whose fail number equals this value turns the round untouchable.
		/// </summary>
		private const int MaxFailCount = 3;

		/// <summary>
		/// Next fail number, post-incremented on each losing pick. It starts at 1 because the fail
		/// states are named girl1, girl2 and so on, so the first loss uses girl1.
		/// </summary>
		private int failIndex = 1;

		/// <summary>
		/// Number of wins so far and index of the next step item to fill. Reaching
		/// winStepObjects.Count sets IsWon, and Restore also reads it to pick the amount for each
		/// replayed pick.
		/// </summary>
		private int winIndex = 0;

		/// <summary>
		/// Step markers stepItem0, stepItem1 and so on, in index order; a win at step n flies the
		/// coin to element n.
		/// </summary>
		private readonly List<SceneObject> winStepObjects = new List<SceneObject>(16);
		/// <summary>
		/// Blink overlays item_blink0 and onward, indexed by item selection and used to stop
		/// blinking on the picked item.
		/// </summary>
		private readonly List<SceneObject> blinkingObjects = new List<SceneObject>(16);

		private SceneObject coin;
		private SceneObject star;
		private SceneObject starPlaceholder;
		private SceneObject winnerScene;

		private readonly string winnerScenePath;

		public BeautifulBanditsRound(SlotsGame game, string path, XmlNode config, string winnerScenePath)
			: base(game, path, config, 1, ConfigReaderType.Default)
		{
			this.winnerScenePath = winnerScenePath;

			// In this class, only AddActionToQueue sets it to true, once every step item is
			// filled.
			this.IsWon = false;
		}

		public override void Create(IContentManager contentManager, BonusLevelResponse response, ISoundManager soundManager, StartParams startParams)
		{
			base.Create(contentManager, response, soundManager, startParams);

			// Steps must be collected before SetWinTexts, whose check and loop are sized by
			// winStepObjects.
			this.winStepObjects.AddRange(this.FillObjects("stepItem{0}"));
			this.blinkingObjects.AddRange(this.FillObjects("item_blink{0}"));

			this.SetWinTexts(response);

			this.coin = this.Scene.FindById<SceneObject>("coin");
			this.star = this.Scene.FindById<SceneObject>("star");
			this.starPlaceholder = this.Scene.FindById<SceneObject>("starPlaceholder");
		}

		/// <summary>
		/// Looks up the pattern with index 0, 1, 2 and so on, and stops at the first missing id.
		/// Only an unbroken run from 0 is collected: with stepItem0 absent the list is empty, and
		/// stepItem5 after a gap at stepItem4 is never reached.
		/// </summary>
		private IEnumerable<SceneObject> FillObjects(string pattern)
		{
			var stepObjects = new List<SceneObject>(16);
			var index = 0;
			SceneObject stepObjectsStep;
			do
			{
				stepObjectsStep = this.Scene.FindById<SceneObject>(String.Format(pattern, index));

				if (stepObjectsStep != null)
				{
					stepObjects.Add(stepObjectsStep);
				}

				++index;
			}
			while (stepObjectsStep != null);

			return stepObjects;
		}

		private void SetWinTexts(BonusLevelResponse response)
		{
			// Labels are written only when the response has at least one more value than there are
			// steps, because GetStepAmountList drops one value; for example, 8 steps need 9
			// values.
			if (response == null || response.values == null || response.values.Count - 1 < this.winStepObjects.Count)
			{
				return;
			}

			var amountsOfSteps = this.GetStepAmountList(response);
			for (var index = 0; index < this.winStepObjects.Count; ++index)
			{
				var textObject = this.winStepObjects[index].FindById<TextSceneObject>("dimTextValue");
				if (textObject != null)
				{
					textObject.Text = StringFormater.StringSeparatedByCommaFromNumber(amountsOfSteps[index]);
				}
			}
		}

		/// <summary>
		/// Sorts a copy of response.values ascending and drops the smallest, so values [500, 0,
		/// 250, 100] give [100, 250, 500] and step n shows the n-th amount of that list. values
		/// must be non-null and non-empty, since RemoveAt(0) on an empty list throws.
		/// </summary>
		private List<int> GetStepAmountList(BonusLevelResponse response)
		{
			var listValues = new List<int>(response.values);
			listValues.Sort();

			listValues.RemoveAt(0);
			return listValues;
		}

		protected override void OnRoundItemSelected(int selection = -1)
		{
			// The click sound plays before the base handling of the selection.
			this.PlaySound("item_click");

			base.OnRoundItemSelected(selection);
		}

		protected override void ShowIntroScene(StartParams startParams, BonusLevelResponse response)
		{
			// Equivalent to: not restored, or restored with no additionalIcons. In those cases the
			// intro popup is shown; a restore that carries earlier picks skips the intro and
			// enables touch directly.
			if (!startParams.IsRestored
				|| (startParams.IsRestored && response.additionalIcons == null))
			{
				this.PopupRound.ShowIntroScene();
			}
			else
			{
				this.SetRoundTouchable(true);
			}
		}

		protected override void AfterCloseStartPopup(object sender, EventArgs eventArgs)
		{
            // Executor context 2 runs with no arguments when the start popup closes, then the
            // start song is stopped and the background music started.
            this.m_executorStates.Execute(this.Scene, this.m_configReader.executorContexts[2].MethodName, null, this.m_configReader.executorContexts[2].RuntimeActions);
			SoundManager.Stop("start_bonus_song");
			this.PlaySound("bg_music");
		}

		public override void StartSelectedAnimation(int selection, BonusLevelResponse response, bool isMinigameFinished = false)
		{
			// The picked item's blink is stopped before its animation is queued.
			this.StopBlinking(selection);
			var lastAction = this.AddActionToQueue(selection, response);

			// The finish animation is queued only for the last pick of the game and only when the
			// pick produced a non-null last action, so it follows that pick's animation in the
			// queue.
			if (!isMinigameFinished)
			{
				return;
			}

			if (lastAction == null)
			{
				return;
			}

			this.m_queueAnimationManager.AddToQueue(() => this.StartFinishAntimation(selection, response));
		}

		/// <summary>
		/// Switches the selected item's blink object to not_blinking only when its first active
		/// state is blinking and a not_blinking state exists. An out-of-range selection or a
		/// missing object does nothing.
		/// </summary>
		private void StopBlinking(int selection)
		{
			if (selection >= 0 && selection < this.blinkingObjects.Count && this.blinkingObjects[selection] != null)
			{
				var stateMachine = this.blinkingObjects[selection].StateMachine;
				if (stateMachine != null
					&& stateMachine.ActiveStates != null
					&& stateMachine.ActiveStates.Count > 0
					&& stateMachine.ActiveStates[0].Id.Equals(FastString.Make("blinking")))
				{
					var neededState = stateMachine.StateMachine.FindStateById(FastString.Make("not_blinking"));
					if (neededState != null)
					{
						stateMachine.PostEvent(new ParamEvent<FastString>(neededState.Id));
					}
				}
			}
		}

		/// <summary>
		/// Chooses win or lose from the response, queues the matching animation and returns a state
		/// enter action that the caller treats as the pick's last action. A pick wins only when
		/// amount &gt; 0 and values[0] &gt; 0; for example, amount 100 with values [0] still loses.
		/// </summary>
		private AbstractIntervalAction AddActionToQueue(int selection, BonusLevelResponse response)
		{
			AbstractIntervalAction lastAction;

			if (response.amount > 0 && response.values != null && response.values.Count > 0 && response.values[0] > 0)
			{
				// stepIndex keeps the value before the increment: the first win targets stepItem0
				// and leaves winIndex at 1. With 8 steps, the eighth win makes winIndex 8 and sets
				// IsWon.
				var stepIndex = this.winIndex++;
				if (this.winIndex == this.winStepObjects.Count)
				{
					this.IsWon = true;
				}

				var steepStepObject = this.Scene.FindById<SceneObject>(this.GetCurrentWinStepId(stepIndex));
				// The step's win-state enter action. The step_point check fires once when it
				// begins, and it is handed to the queue together with the animation callback.
				lastAction = steepStepObject.StateMachine.FindStateById(FastString.Make("win")).EnterAction;

				Utils.SubscribeFireOnceEvent(
					a => lastAction.Beginning += a,
					a => lastAction.Beginning -= a,
					() => this.PlayStepSound(stepIndex));

				// The amount is read into a local now, so the queued callback uses this pick's
				// value.
				var amount = response.amount;
				this.m_queueAnimationManager.AddToQueue(
					() =>
						{
							this.StartWinAnimation(selection, amount, stepIndex);
							this.PlayCoinSound();
						},
					lastAction);
			}
			else
			{
				// Local copy of the post-incremented field: the first loss uses 1 and leaves the
				// field at 2, matching the state ids girl1, girl2 and girl3.
				var failIndex = this.failIndex++;

				// Here lastAction is the enter action of the girls object's girlN state; the jail
				// sound plays once when it is done.
				lastAction = this.Scene.FindById<SceneObject>("girls").StateMachine.FindStateById(FastString.Make(this.GetCurrentFailStepId(failIndex))).EnterAction;
				Utils.SubscribeFireOnceEvent(
					a => lastAction.Done += a,
					a => lastAction.Done -= a,
					() => this.PlaySound("jail"));

				// For a loss, the queue item is an empty action held by an activator.
				// StartLoseAnimation starts it only when the lose executor run ends, so the queue
				// entry completes after that run rather than at once.
				var emptyAction = new EmptyAction();
				var actionActivator = new ActionActivator(this.m_game, emptyAction);
				this.m_queueAnimationManager.AddToQueue(
					() =>
						{
							this.StartLoseAnimation(selection, failIndex, actionActivator);
							this.PlayStarSound();
						},
					actionActivator.Action);
			}

			return lastAction;
		}

		private string GetCurrentWinStepId(int index)
		{
			return "stepItem" + index;
		}

		private string GetCurrentFailStepId(int index)
		{
			return "girl" + index;
		}

		/// <summary>
		/// Fills the context 0 parameters for this step. Argument 0 becomes the Win format applied
		/// to the selection and argument 1 the formatted amount, and the coin flight is registered
		/// as flying_coin before the executor runs.
		/// </summary>
		protected void StartWinAnimation(int selection, double amount, int stepIndex)
		{
			if (this.IsDestroyed || this.m_items == null || this.m_items.Count == 0)
			{
				return;
			}

			var animationArgs = this.m_configReader.executorContexts[0].GetParameters(stepIndex, amount);
			animationArgs[0] = string.Format(this.m_configReader.executorContexts[0][0].Win, selection);
			animationArgs[1] = StringFormater.StringSeparatedByCommaFromNumber(amount);

			var action = this.CreateCoinAction(this.m_items[selection].Container, this.winStepObjects[stepIndex]);

			// Registered before Execute, so the executor run finds this pick's coin flight under
			// flying_coin.
			this.AppendFlyingAnimation(0, "flying_coin", action);

			// When this coin lands, the previous step (stepIndex - 1) moves to after_win. For the
			// first step the index is -1 and nothing happens.
			this.SetPreviousItemFinishState(stepIndex - 1, action);

            this.m_executorStates.Execute(this.Scene, this.m_configReader.executorContexts[0].MethodName, animationArgs, this.m_configReader.executorContexts[0].RuntimeActions);
		}

		/// <summary>
		/// Posts the after_win state event to the given step once, when the action is done.
		/// Out-of-range indexes and steps without an after_win state are skipped.
		/// </summary>
		private void SetPreviousItemFinishState(int stepIndex, AbstractIntervalAction actionToSubscribeTo)
		{
			if (stepIndex < 0 || stepIndex >= this.winStepObjects.Count)
			{
				return;
			}

			var afterWinState = this.winStepObjects[stepIndex].StateMachine.FindStateById(FastString.Make("after_win"));
			if (afterWinState != null)
			{
				Utils.SubscribeFireOnceEvent(
					a => actionToSubscribeTo.Done += a,
					a => actionToSubscribeTo.Done -= a,
					() => this.winStepObjects[stepIndex].StateMachine.PostEvent(new ParamEvent<FastString>(afterWinState.Id)));
			}
		}

		/// <summary>
		/// Runs the lose executor (context 1) with argument 1 set to the Lose format for this fail
		/// number and the star flight registered as flying_star. It also links the end of the
		/// executor run to the activator that completes the queued lose item.
		/// </summary>
		protected void StartLoseAnimation(int selection, int failingIndex, ActionActivator actvr)
		{
			if (this.IsDestroyed || this.m_items == null || this.m_items.Count == 0)
			{
				return;
			}

			var animationArgs = this.m_configReader.executorContexts[1].GetParameters(selection, 0);
			animationArgs[1] = string.Format(this.m_configReader.executorContexts[1][1].Lose, failingIndex);

			var action = this.CreateStarAction(this.m_items[selection].Container, this.starPlaceholder);

			this.AppendFlyingAnimation(1, "flying_star", action);

			// Starts the activator when an executor run ends. Once the activator's action begins,
			// the handler removes itself, so a later run does not start it again.
			EventHandler<SMEditor.App.AutoGenerate.ExecuteArgs> executorDoneDelegate = (a, b) => actvr.Start();

			Utils.SubscribeFireOnceEvent(
				a => actvr.Action.Beginning += a,
				a => actvr.Action.Beginning -= a,
				() => this.m_executorStates.OnExecuteEnded -= executorDoneDelegate);

			// Subscribed before Execute so that the end of this run is not missed.
			this.m_executorStates.OnExecuteEnded += executorDoneDelegate;

            this.m_executorStates.Execute(this.Scene, this.m_configReader.executorContexts[1].MethodName, animationArgs, this.m_configReader.executorContexts[1].RuntimeActions);

			// With MaxFailCount 3, the third loss (failingIndex 3) disables further picks.
			if (failingIndex == MaxFailCount)
			{
				this.SetRoundTouchable(false);
			}
		}

		/// <summary>
		/// Adds or replaces the runtime action under the given key, so each pick's executor run
		/// uses the flight built for that pick instead of the first one stored.
		/// </summary>
		private void AppendFlyingAnimation(int contextIndex, string flyingAmination, AbstractAction abstractIntervalAction)
		{
			if (!this.m_configReader.executorContexts[contextIndex].RuntimeActions.ContainsKey(flyingAmination))
			{
				this.m_configReader.executorContexts[contextIndex].RuntimeActions.Add(flyingAmination, abstractIntervalAction);
			}
			else
			{
				this.m_configReader.executorContexts[contextIndex].RuntimeActions[flyingAmination] = abstractIntervalAction;
			}
		}

		/// <summary>
		/// Moves the coin linearly from the source's position to the target's over
		/// FlyActionDuration. The coin is placed at the start and shown when the action begins, and
		/// hidden when it is done.
		/// </summary>
		private AbstractIntervalAction CreateCoinAction(SceneObject from, SceneObject to)
		{
			var action = new InterpolateAction<Vector2D>().WithParameters(FlyActionDuration, from.Model.Position, to.Model.Position, Vector2D.LinearInterpolation);
			action.ValueChange += v => this.coin.Model.Position = v;

			Utils.SubscribeFireOnceEvent(
			 a => action.Beginning += a,
			 a => action.Beginning -= a,
			 () =>
			 {
				 this.coin.Model.Position = from.Model.Position;
				 this.coin.Visible = true;
			 });

			Utils.SubscribeFireOnceEvent(
			 a => action.Done += a,
			 a => action.Done -= a,
			 () => this.coin.Visible = false);

			return action;
		}

		private AbstractIntervalAction CreateStarAction(SceneObject from, SceneObject to)
		{
			// The star starts at the source-to-placeholder size ratio and ends at the
			// placeholder-to-star size ratio times the placeholder's scale. For example, item
			// 200x100, placeholder 50x50, star 100x100 and placeholder scale (1,1) give start
			// (4,2) and final (0.5,0.5).
			var startScale = new Evtero.Vector2D((float)from.Model.Size.Width / to.Model.Size.Width, (float)from.Model.Size.Height / to.Model.Size.Height);
			var finalScale = new Evtero.Vector2D((float) to.Model.Size.Width/this.star.Model.Size.Width,
			  (float) to.Model.Size.Height/this.star.Model.Size.Height)*to.Model.Scale;

			var translateAction = new InterpolateAction<Vector2D>()
					.WithParameters(
								FlyActionDuration,
								from.Model.Position,
								to.Model.Position,
								Vector2D.LinearInterpolation);
			var scaleAction = new InterpolateAction<Vector2D>().WithParameters(FlyActionDuration, startScale, finalScale, Vector2D.LinearInterpolation);
			scaleAction.ValueChange += v => this.star.Model.Scale = v;

			translateAction.ValueChange += v => this.star.Model.Position = v;

			// Position and scale run together. The Beginning handler resets both and shows the
			// star, and the Done handler hides it.
			var flyAction = new ParallelAction(translateAction, scaleAction);

			Utils.SubscribeFireOnceEvent(
				a => flyAction.Beginning += a,
				a => flyAction.Beginning -= a,
				() =>
				{
					this.star.Model.Position = from.Model.Position;
					this.star.Model.Scale = startScale;
					this.star.Visible = true;
				});

			Utils.SubscribeFireOnceEvent(
				a => flyAction.Done += a,
				a => flyAction.Done -= a,
				() => this.star.Visible = false);

			return flyAction;
		}

		/// <summary>
		/// OnFinishAnimationCompleted is raised right after either branch starts, without waiting
		/// for the winner overlay's timer.
		/// </summary>
		public override void StartFinishAntimation(int selection, BonusLevelResponse response)
		{
			if (this.IsWon)
			{
				this.ShowWinnerCoinsScene();
			}
			else
			{
				// Unpicked items are dimmed using the up, dimmed_coin and dimmed_sheriff state
				// names.
				this.ShowNonSelectedItemsAsDimmed(response, "up", "dimmed_coin", "dimmed_sheriff");
			}

			this.OnFinishAnimationCompleted();
		}

		/// <summary>
		/// Adds the winner overlay as a child of the round scene and plays the winner sound. The
		/// overlay is removed with DisposeAndReload once a 3000f empty action completes.
		/// </summary>
		private void ShowWinnerCoinsScene()
		{
			this.winnerScene = this.BuildWinnerScene();
			this.winnerScene.Model.Position -= new Evtero.Vector2D(this.Scene.Model.Position.X, 0);
			this.Scene.AddChild(this.winnerScene);

			this.PlaySound("winner");

			var action = new EmptyAction().WithDuration(3000f);

			Utils.SubscribeFireOnceEvent(
				a => action.Done += a,
				a => action.Done -= a,
				() => this.Scene.RemoveChild(this.winnerScene, ComponentRemoveMode.DisposeAndReload));

			new ActionActivator(this.m_game, action).Start();
		}

		/// <summary>
		/// Builds the root object from the winnerScenePath resource and wraps it in a container
		/// whose draw order is int.MaxValue, the highest possible value.
		/// </summary>
		private SceneObject BuildWinnerScene()
		{
			var builder = new SceneBuilder(this.m_game, this.m_contentManager);
			var resource = this.m_contentManager.Load<SceneResource>(this.winnerScenePath);
			var root = builder.BuildSceneObject<SceneObject>("root", resource);
			root.Initialize();

			var container = new SceneObject(this.Game, this.m_contentManager);
			container.DrawOrder = int.MaxValue;
			container.AddChild(root);

			return container;
		}

		/// <summary>
		/// Replays stored picks through AddActionToQueue: icons holds the picked item indexes and
		/// additionalIcons the matching values. Each replay gets amountList[winIndex], and winIndex
		/// advances only on wins. For example, icons [4, 7] with additionalIcons [1, 0] wins item 4
		/// with amountList[0], then loses item 7 with amountList[1] because its value is 0.
		/// </summary>
		public override void Restore(BonusLevelResponse mBonusStartGameMessage)
		{
			if (mBonusStartGameMessage.additionalIcons == null || mBonusStartGameMessage.icons == null)
			{
				return;
			}

			// Touch stays off until the last replayed action is done, and then only the unpicked
			// items are re-enabled.
			this.SetRoundTouchable(false);

			var amountList = this.GetStepAmountList(mBonusStartGameMessage);

			AbstractIntervalAction action = null;

			// Recorded picks are added before the replay so that SetNonSelectedItemsTouchable
			// excludes them.
			this.m_selectedItemIndexes.AddRange(mBonusStartGameMessage.icons);
			for (var i = 0; i < mBonusStartGameMessage.icons.Count; i++)
			{
				var response = new BonusLevelResponse
				{
					amount = amountList[this.winIndex],
					values = new List<int>(1) { (int)mBonusStartGameMessage.additionalIcons[i] }
				};

				action = this.AddActionToQueue(mBonusStartGameMessage.icons[i], response);
			}

			if (action != null)
			{
				Utils.SubscribeFireOnceEvent(a => action.Done += a, b => action.Done -= b, this.SetNonSelectedItemsTouchable);
			}
		}

		private void SetNonSelectedItemsTouchable()
		{
			// Keeps the items whose position in m_items is not among the selected indexes.
			var items = this.m_items.Where((p, index) => !this.m_selectedItemIndexes.Contains(index)).ToArray();

			foreach (var item in items)
			{
				item.IsTouchable = true;
			}
		}

		private void PlaySound(string name)
		{
			if (this.SoundManager != null)
			{
				this.SoundManager.Play(name, false, false);
			}
		}

		/// <summary>
		/// step_point plays only when the fourth or seventh step item (index 3 or 6) starts its
		/// win.
		/// </summary>
		private void PlayStepSound(int index)
		{
			if (index == 3 || index == 6)
			{
				this.PlaySound("step_point");
			}
		}

		private void PlayCoinSound()
		{
			this.PlayItemSelectedSound("item_win");
		}

		private void PlayStarSound()
		{
			this.PlayItemSelectedSound("item_lose");
		}

		/// <summary>
		/// Stopping first restarts the sound if it is still playing from an earlier pick.
		/// </summary>
		private void PlayItemSelectedSound(string name)
		{
			if (this.SoundManager == null)
			{
				return;
			}

			this.SoundManager.Stop(name);
			this.SoundManager.Play(name, false, false);
		}
	}
}
