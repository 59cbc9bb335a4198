/*
 * Runs the picks round for this minigame. Each pick either adds to the total win or, when the
 * server amount is negative, grants that many extra picks. The public entry points queue work on
 * m_queueAnimationManager, and each queued step runs the protected overload. That overload
 * registers per-pick runtime actions, starts the scene executor, and updates the counters when the
 * executor reports it has ended. Restore replays every earlier pick through the same queue, so the
 * round ends up in the same visual state it had before.
 */
using ValvoRix.Infrastructure.Sound;
using Evtero;
using Evtero.Actions;
using Evtero.Content;
using Evtero.Input;
using Evtero.Scene;
using Evtero.States;
using Slots.Common;
using SMEditor.App.AutoGenerate;
using System;
using Slots.Common.Plugin.Model;
using ValvoRix.Infrastructure.Helpers;

namespace Plugin.Common.Minigame.SmartMiniGameV2
{
	public class KabukiRoundWithPicks : RoundWithPicks
	{
		public KabukiRoundWithPicks(SlotsGame game, string path, XmlNode config, int roundId = 1) :
			base(game, path, config, roundId)
		{}

		/// <summary>
		/// Reads levelAmount before queuing, so the deferred step uses this response's amount. When
		/// this is the last pick, the round stops taking touches first, and the finish animation is
		/// queued after the pick animation.
		/// </summary>
		public override void StartSelectedAnimation(int selection, BonusLevelResponse response, bool isMinigameFinished = false)
		{
			var amount = response.levelAmount;

			if (isMinigameFinished)
				SetRoundTouchable(false);

			EmptyAction act = new EmptyAction();
			// The protected overload starts this activator when the executor finishes, and its
			// action goes into the queue together with the step.
			var actvr = new ActionActivator(Game, act);

			m_queueAnimationManager.AddToQueue(() =>
			{
				StartSelectedAnimation(selection, amount, actvr);
			}, actvr.Action);

			if (isMinigameFinished)
				m_queueAnimationManager.AddToQueue(() => StartFinishAntimation(selection, response));
		}

		public override void Restore(BonusLevelResponse mBonusStartGameMessage)
		{
			// Touches stay off while the earlier picks are replayed; the last queued step turns
			// them back on.
			SetRoundTouchable(false);

			var values = mBonusStartGameMessage.values;
			var icons = mBonusStartGameMessage.icons;
			var valuesCount = values.Count;
			// NUMBER_OF_ROOM selects the entry of the FAILS list that becomes the picks counter.
			// With room 1 and FAILS [3, 5], the counter starts at 5.
			var numberOfRoom = mBonusStartGameMessage.GetAdditionalValue<int>("NUMBER_OF_ROOM");
			var list = mBonusStartGameMessage.GetAdditionalValueList<object>("FAILS");
			
			SetPicksCounter((int)list[numberOfRoom]);
			SetTotalWin(0);

			// values and icons are read as parallel lists, so icons[i] is the item that produced
			// values[i]. Each entry is queued in its original order.
			for (var i = 0; i < valuesCount; i++)
			{
				EmptyAction act = new EmptyAction();
				var actvr = new ActionActivator(Game, act);
				var icon = icons[i];
				var value = values[i];

				// Records the icon as already selected before its animation plays.
				m_selectedItemIndexes.Add(icon);

				m_queueAnimationManager.AddToQueue(() =>
				{
					StartSelectedAnimation(icon, value, actvr);
				}, actvr.Action);
			}

			m_queueAnimationManager.AddToQueue(() =>
			{
				SetRoundTouchable(true);
			});
		}

		protected override void AfterAddFinishPopup(object sender, SceneObject scene)
		{
			// Hides the scene object "character" once the finish popup has been added.
			Scene.FindById<SceneObject>("character").Visible = false;
		}

		/// <summary>
		/// A negative amount means extra picks and a non-negative one means a win. For example,
		/// with 3 picks left, a pick of -2 drops the counter to 2 right away, then raises it to 4
		/// when the executor ends. A pick of 150 sets the total win to 150.
		/// </summary>
		protected void StartSelectedAnimation(int selection, double amount, ActionActivator actvr)
		{
			m_items[selection].NumberText = Math.Abs((int)amount);

			EventHandler<ExecuteArgs> updatePicksCounterAction = null;

			// Clears the runtime actions left by the previous pick, so the keyed Adds below
			// register fresh actions for this selection.
			m_configReader.executorContexts[0].RuntimeActions.Clear();

			var actionCharSound = new EmptyAction();
			actionCharSound.Beginning += () =>
			{
				SoundManager.Play("character_" + RoundId);
			};
			m_configReader.executorContexts[0].RuntimeActions.Add("character_sound", actionCharSound);

			var actionItemWin = new EmptyAction();
			actionItemWin.Beginning += () =>
			{
				// For extra picks, a picks item is placed at the picked item's position and drawn
				// above everything else. The code plays "item_win_pick" and falls back to
				// "item_win" when Play returns null.
				if (amount < 0)
				{
					var container = GetPicksItem();
					container.NumberText = Math.Abs((int)amount);
					container.Container.Model.Position = m_items[selection].Container.Model.Position;
					container.Container.DrawOrder = Int32.MaxValue;
					m_scene.AddChild(container.Container);
					if (SoundManager.Play("item_win_pick") == null)
						SoundManager.Play("item_win");
				}
				else
					SoundManager.Play("item_win");
			};
			m_configReader.executorContexts[0].RuntimeActions.Add("item_win", actionItemWin);

			updatePicksCounterAction = new EventHandler<ExecuteArgs>((a, b) =>
			{
				// Removes itself first, so it runs for this execute only and does not fire again
				// on later picks.
				m_executorStates.OnExecuteEnded -= updatePicksCounterAction;

				actvr.Start();

				if (amount < 0)
				{
					m_picksAvailable += Math.Abs((int)amount);
					FakePicksAvailable = m_picksAvailable;
					SetPicksCounter(m_picksAvailable);
				}
				else
				{
					SetTotalWin(amount);
				}
			});

			m_executorStates.OnExecuteEnded += updatePicksCounterAction;

			m_executorStates.Execute(Scene, m_configReader.executorContexts[0].MethodName, m_configReader.executorContexts[0].GetParameters(selection, amount), m_configReader.executorContexts[0].RuntimeActions);

			// The counter drops as soon as the executor starts; any extra picks are added later,
			// in the OnExecuteEnded handler.
			m_picksAvailable--;
			SetPicksCounter(m_picksAvailable);
		}
    }
}
