/*
 * Runs a pick-an-item round that counts successes and fails. Create fills the paytable texts from
 * the response values and shows the fail limit, Restore replays saved picks, and
 * StartSelectedAnimation queues the reveal for a new pick. Each reveal goes through
 * ProcessSuccessResponse or ProcessFailResponse, which record the index, update the paytable or
 * fail display and drive the shared "after_pick" state machine; a queued reset to "default"
 * follows. On the last pick, ProcessFinishResponse dims the unpicked items and hooks one of them.
 * When its state is entered the round ends, after the "lovec" win animation if IsWon was set.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ValvoRix.Infrastructure.Sound;
using ValvoRix.Infrastructure.Helpers;
using Evtero;
using Evtero.Actions;
using Evtero.Events;
using Evtero.Scene;
using Evtero.States;
using Plugin.MiniGame;
using Slots.Common;
using Slots.Common.Plugin.Model;
using Evtero.Content;

namespace Plugin.Common.Minigame.SmartMiniGameV2
{
	public class ConcreteRoundWithFail : RoundWithFail
	{
		/// <summary>
		/// Number of successful picks. It also indexes PaytableStates, so the first success selects
		/// PaytableStates[1], and reaching PaytableStates.Count - 1 marks the round as won in
		/// ProcessFinishResponse.
		/// </summary>
		private int countOfSuccess;
		/// <summary>
		/// The "after_pick" state machine, looked up in Create, so Create must run before Restore
		/// or StartSelectedAnimation. Every reveal posts its win or lose state here and then a
		/// reset to "default".
		/// </summary>
		private StateMachine m_itemStateMachine;
		/// <summary>
		/// Lets only one dimmed item carry the OnOnStateEntered handler, so the round ends once
		/// rather than once per item.
		/// </summary>
		private bool m_isFinishSubscribed;

		public ConcreteRoundWithFail(SlotsGame game, string path, XmlNode config) : base(game, path, config)
		{
		}

		protected override void OnRoundItemSelected(int selection = -1)
		{
			// Disabled before the base call so the picked item cannot be touched again.
			GetItemByIndex(selection).IsTouchable = false;
			base.OnRoundItemSelected(selection);
			SoundManager.Play("itemClick");
		}

		private SceneObject m_winTextObject;

		public override void Create(IContentManager contentManager, BonusLevelResponse response, ISoundManager soundManager, StartParams startParams)
		{
			base.Create(contentManager, response, soundManager, startParams);
			IsWon = false;
			m_itemStateMachine = Scene.FindById<SceneObject>("after_pick").StateMachine;

			var linesWin = new List<int>();
			foreach (var value in response.values)
			{
				linesWin.Add(value);
			}
			// Sorted ascending so the labels run from smallest to largest: values 50, 10, 20 give
			// win_0=10, win_1=20, win_2=50.
			linesWin.Sort();

			//filling the scroll panel with the minigame win container template
			if (m_configReader.m_paytableTextContainerPattern != null)
			{
				m_winTextObject = Scene.FindById<SceneObject>(m_configReader.m_paytableTextContainerPattern);
				for (var i = 0; i < response.values.Count; i++)
				{
					// Every object with id win_i inside the template gets the same text, so a
					// template may repeat a label.
					var winTextObjects = m_winTextObject.FindAllById<TextSceneObject>("win_" + i);

					foreach (var win in winTextObjects)
					{
						win.Text = StringFormater.StringSeparatedByCommaFromNumber(linesWin[i]);
					}
				}
			}

			SetPossibleFailCount();
		}

		private void SetPossibleFailCount()
		{
			var failsText = Scene.FindById<TextSceneObject>("fails_text");
			if (failsText != null)
			{
				failsText.Text = MaxFailCount.ToString();
			}
		}

		public override void Restore(BonusLevelResponse mBonusStartGameMessage)
		{
			// Without a FAILS list nothing is replayed and the configured MaxFailCount stays.
			if (mBonusStartGameMessage.additionalValues == null || mBonusStartGameMessage.GetAdditionalValueList<int>("FAILS") == null)
			{
				return;
			}
			var roomNumber = mBonusStartGameMessage.GetAdditionalValue<int>("NUMBER_OF_ROOM", 0);
			// FAILS holds one fail limit per room; NUMBER_OF_ROOM defaults to 0, which picks the
			// first entry.
			MaxFailCount = mBonusStartGameMessage.GetAdditionalValueList<int>("FAILS")[roomNumber];
			SetPossibleFailCount();
			// Rooms count from zero here but the "lovec" states count from one, so room 0 posts
			// "lvl1".
			Scene.FindById<SceneObject>("lovec").StateMachine.PostEvent(new ParamEvent<FastString>("lvl" + (roomNumber + 1)));

			FailStatePattern = string.Format(FailStatePattern, MaxFailCount, "{0}");

			Scene.FindById<SceneObject>(FailPattern).StateMachine.PostEvent(new ParamEvent<FastString>(string.Format(FailStatePattern, 0)));
			var resetAction = m_itemStateMachine.FindStateById<State>("default").EnterAction;
			if (mBonusStartGameMessage.additionalIcons != null)
			{
				// All saved picks are disabled at once, before any animation replays.
				// additionalIcons[i] gives the outcome of the pick at icons[i]: above zero is a
				// success, otherwise a fail.
				for (var i = 0; i < mBonusStartGameMessage.icons.Count; i++)
				{
					m_items[mBonusStartGameMessage.icons[i]].IsTouchable = false;
				}
				for (var i = 0; i < mBonusStartGameMessage.additionalIcons.Count; i++)
				{
					// Copied so each queued lambda captures its own index and not the shared loop
					// variable.
					var index = i;
					var goingState = (int)mBonusStartGameMessage.additionalIcons[i] > 0 ? m_configReader.WinStates[0].StateKey : m_configReader.LoseStates[0].StateKey;					var restoreProcessAction = m_itemStateMachine.FindStateById<State>(goingState).EnterAction;
					if ((int)mBonusStartGameMessage.additionalIcons[i] > 0)
					{
						m_queueAnimationManager.AddToQueue(() => ProcessSuccessResponse(mBonusStartGameMessage.icons[index], goingState),
							restoreProcessAction);
					}
					else
					{
						m_queueAnimationManager.AddToQueue(() => ProcessFailResponse(mBonusStartGameMessage.icons[index], goingState),
							restoreProcessAction);
					}
					// Each replayed pick is followed by a reset so the next reveal starts from
					// "default".
					m_queueAnimationManager.AddToQueue(() => m_itemStateMachine.PostEvent(new ParamEvent<FastString>("default")), resetAction);
				}
			}
		}

		/// <summary>
		/// Only values[0] decides the outcome: above zero takes the first win state, zero or less
		/// the first lose state. A null values list queues nothing, not even the finish step.
		/// </summary>
		public override void StartSelectedAnimation(int selection, BonusLevelResponse response, bool isMinigameFinished = false)
		{
			if (response.values != null)
			{
				var result = response.values[0];
				var goingState = result > 0 ? m_configReader.WinStates[0].StateKey : m_configReader.LoseStates[0].StateKey;
				if (result > 0)
				{
					m_queueAnimationManager.AddToQueue(() => ProcessSuccessResponse(selection, goingState),
						m_itemStateMachine.FindStateById<State>(goingState).EnterAction);
				}
				else
				{
					m_queueAnimationManager.AddToQueue(() => ProcessFailResponse(selection, goingState),
						m_itemStateMachine.FindStateById<State>(goingState).EnterAction);
				}

				m_queueAnimationManager.AddToQueue(() => m_itemStateMachine.PostEvent(new ParamEvent<FastString>("default")),
					m_itemStateMachine.FindStateById<State>("default").EnterAction);

				if (isMinigameFinished)
				{
					// Queued last so the finish runs after the final reveal and its reset.
					m_queueAnimationManager.AddToQueue(() => ProcessFinishResponse(response));
				}
			}
		}

		/// <summary>
		/// Walks zIcons and dims every item that was not picked, using its win or lose state with
		/// "_dim" appended. Indexes past m_items are skipped. The IsWon check does not depend on i,
		/// so it runs only when zIcons is not empty.
		/// </summary>
		private void ProcessFinishResponse(BonusLevelResponse response)
		{
			// show not selected items
			for (var i = 0; i < response.zIcons.Count; i++)
			{
				// there is special winning state for concrete minigame, so for that it needs to follow an additional condition
				if (countOfSuccess >= m_configReader.PaytableStates.Count - 1)
				{
					IsWon = true;
				}
				var zIcon = response.zIcons[i] as Icon;
				if (!(m_items.Count > i) || m_selectedItemIndexes.Contains(i))
				{
					continue;
				}
				var stateKey = zIcon.value > 0 ? m_configReader.WinStates[0].StateKey : m_configReader.LoseStates[0].StateKey;
				stateKey += "_dim";
				// Only the first unpicked item is hooked. Its state entry stands for the whole
				// finish animation.
				if (!m_isFinishSubscribed)
				{
					m_isFinishSubscribed = true;
					// OnOnStateEntered is considered as OnFinishAnimationCompleted.
					m_items[i].OnStateEntered += OnOnStateEntered;
				}
				m_items[i].SetState(stateKey);
			}
		}

		/// <summary>
		/// m_failCount goes up before formatting, so the first fail posts the pattern with 1. Both
		/// the item and the shared after_pick machine enter goingState.
		/// </summary>
		private void ProcessFailResponse(int selection, string goingState)
		{
			SoundManager.Play("item_lose");
			m_selectedItemIndexes.Add(selection);
			m_failCount++;
			var failContainerObject = Scene.FindById<SceneObject>(FailPattern).StateMachine;
			var failStateString = string.Format(FailStatePattern, m_failCount);
			failContainerObject.PostEvent(new ParamEvent<FastString>(failStateString));
			m_items[selection].SetState(goingState);
			m_itemStateMachine.PostEvent(new ParamEvent<FastString>(goingState));
		}

		private void ProcessSuccessResponse(int selection, string goingState)
		{
            SoundManager.Play("item_win");
			m_selectedItemIndexes.Add(selection);
			// Incremented first, so the first success posts PaytableStates[1]. Once countOfSuccess
			// reaches PaytableStates.Count, the paytable and "wins" displays stop advancing.
			countOfSuccess++;
			m_items[selection].SetState(goingState);
			if (m_configReader.PaytableStates != null && countOfSuccess < m_configReader.PaytableStates.Count)
			{
				Scene.FindById<SceneObject>(m_configReader.m_paytableContainer).StateMachine.PostEvent(
					new ParamEvent<FastString>(m_configReader.PaytableStates[countOfSuccess].StateKey));

				Scene.FindById<SceneObject>("wins").StateMachine.PostEvent(new ParamEvent<FastString>(
					m_configReader.PaytableStates[countOfSuccess].StateKey));
			}
			m_itemStateMachine.PostEvent(new ParamEvent<FastString>(goingState));
		}

		/// <summary>
		/// Without a win the round ends at once. With a win every item is hidden, and the end waits
		/// until the "lovec" win state's enter action reports Done.
		/// </summary>
		private void OnOnStateEntered(object sender, EventArgs eventArgs)
		{
			if (!IsWon)
			{
				OnFinishAnimationCompleted();
			}
			else
			{
				foreach (var roundItem in m_items)
				{
					roundItem.Visible = false;
				}
				var meryFSM = Scene.FindById<SceneObject>("lovec").StateMachine;
				var stateWin = meryFSM.FindStateById<State>("win");
				stateWin.EnterAction.Done += OnFinishAnimationCompleted;
				Scene.FindById<SceneObject>("lovec").StateMachine.PostEvent(new ParamEvent<FastString>("win" + ""));
			}
		}
	}
}
