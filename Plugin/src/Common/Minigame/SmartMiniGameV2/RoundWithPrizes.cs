/*
 * Base for rounds where picks fill prizes instead of running a counter. A selection fills up
 * prizes and launches its animation. When the executor ends, a one-shot handler runs
 * SelectExecuteEnded, plus FinishExecuteEnded on the last pick. On restore, the subclass turns the
 * saved message into a queue of responses. Each response is replayed through
 * StartSelectedAnimation, and its executor end dequeues the next one. When the queue is empty it
 * is set to null and RestoreEnded runs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Evtero;
using Evtero.Actions;
using Evtero.Input;
using Evtero.Scene;
using Slots.Common;
using Slots.Common.Plugin.Model;
using SMEditor.App.AutoGenerate;

namespace Plugin.Common.Minigame.SmartMiniGameV2
{
	public abstract class RoundWithPrizes : Round
	{
		/// <summary>
		/// Non-null only while a restore is in progress. Afterwards, HandleRestoreQueue returns at
		/// once, so ordinary picks do not touch it.
		/// </summary>
		private Queue<BonusLevelResponse> _restore;

		protected List<Prize> Prizes { get; private set; }

		protected abstract void FillUpPrizes(int selection, BonusLevelResponse response);

		protected abstract Queue<BonusLevelResponse> CreateRestoreQueue(BonusLevelResponse bonusMessage);

		protected abstract void LaunchSelectedAnimation(int selection, BonusLevelResponse response, bool isMinigameFinished = false);

		/// <summary>
		/// Index of the prize with the most items. When prizes tie, OrderByDescending keeps list
		/// order, so the lowest index wins. First throws if Prizes is empty.
		/// </summary>
		public int WinIndex { get { return Prizes.OrderByDescending(x => x.Level).First().Index; } }

		protected RoundWithPrizes(SlotsGame game, string path, XmlNode config, int roundId = 1) :
			base(game, path, config, roundId, ConfigReaderType.Default)
		{}

		public override void Restore(BonusLevelResponse mBonusStartGameMessage)
		{
			_restore = CreateRestoreQueue(mBonusStartGameMessage);
			SetRoundTouchable(false);

			HandleRestoreQueue();
		}

		public override void StartFinishAntimation(int selection, BonusLevelResponse response)
		{ }

		public override void StartSelectedAnimation(int selection, BonusLevelResponse response, bool isMinigameFinished = false)
		{
			FillUpPrizes(selection, response);
			LaunchSelectedAnimation(selection, response, isMinigameFinished);

			// Subscribed after the animation has been launched, and removed again by the handler
			// itself on its first call.
			m_executorStates.OnExecuteEnded += OnSelectExecuteEnded;

			if (isMinigameFinished)
				m_executorStates.OnExecuteEnded += OnFinishExecuteEnded;
		}

		protected virtual void SelectExecuteEnded()
		{
			HandleRestoreQueue();
		}

		protected virtual void FinishExecuteEnded()
		{
			OnFinishAnimationCompleted();
		}

		protected virtual void RestoreEnded()
		{
			// The round accepts touches again, but items already assigned to a prize stay
			// untouchable, so replayed picks cannot be chosen twice.
			SetRoundTouchable(true);

			foreach (var prize in Prizes)
				prize.SetItemsTouchable = false;
		}

		private void OnSelectExecuteEnded(object sender, ExecuteArgs executeArgs)
		{
			m_executorStates.OnExecuteEnded -= OnSelectExecuteEnded;
			SelectExecuteEnded();
		}

		private void OnFinishExecuteEnded(object sender, ExecuteArgs executeArgs)
		{
			m_executorStates.OnExecuteEnded -= OnFinishExecuteEnded;
			FinishExecuteEnded();
		}

		/// <summary>
		/// Replays one response per executor end. With three queued responses, three animations run
		/// one after another, and the fourth call finds the queue empty and ends the restore.
		/// </summary>
		private void HandleRestoreQueue()
		{
			if (_restore == null)
				return;

			if (_restore.Count > 0)
			{
				var r = _restore.Dequeue();

				// Replays use the default isMinigameFinished of false, so no finish handler is
				// attached during restore.
				StartSelectedAnimation(r.userSelection, r);
				return;
			}

			_restore = null;
			RestoreEnded();
		}

		protected void SetPrizes(IReadOnlyList<int> values)
		{
			Prizes = new List<Prize>(values.Count);

			for (int i = 0; i < values.Count; i++)
			{
				Prizes.Add(new Prize(values[i], i));
				// Prize i gets the scene text whose id is PrizeTextPattern formatted with i, and
				// shows its value with comma separators.
				var t = Scene.FindById<TextSceneObject>(string.Format(m_configReader.PrizeTextPattern, i));
				Utils.SetTextScaled(StringFormater.StringSeparatedByCommaFromNumber(values[i]), t);
			}
		}

		/// <summary>
		/// Both handlers are removed once the action is done, so the beginning callback runs for a
		/// single execution only.
		/// </summary>
		protected static AbstractAction CreateExecutorAction(Action beginning)
		{
			var action = new EmptyAction();

			Action done = null;

			done = () =>
			{
				action.Beginning -= beginning;
				action.Done -= done;
			};

			action.Beginning += beginning;
			action.Done += done;

			return action;
		}

		public override void Dispose()
		{
			if (Prizes != null)
			{
				Prizes.Clear();
				Prizes = null;
			}

			if (_restore != null)
			{
				_restore.Clear();
				_restore = null;
			}

			base.Dispose();
		}

		protected class Prize : IDisposable
		{
			private readonly List<RoundItem> _items;
			
			public long Value { get; private set; }

			public int Index { get; private set; }

			/// <summary>
			/// A prize's level is the number of items added to it.
			/// </summary>
			public int Level { get { return _items.Count; } }

			public int Selection { get; private set; }

			public Prize(long value, int index)
			{
				Index = index;
				Value = value;
				_items = new List<RoundItem>();
			}

			public void AddItem(RoundItem item, int selection)
			{
				_items.Add(item);
				// Keeps only the selection of the item added most recently.
				Selection = selection;
			}

			public void SetItemsState(string state)
			{
				foreach (var item in _items)
					item.SetState(state);
			}

			public bool ContainsItem(RoundItem item)
			{
				return _items.Contains(item);
			}

			public bool SetItemsTouchable
			{
				set
				{
					_items.ForEach(x => x.IsTouchable = value);
				}
			}

			public void Dispose()
			{
				if (_items == null)
					return;

				// Null entries are skipped before the items are disposed and the list is cleared.
				foreach (var item in _items.Where(c => c != null))
				{
					item.Dispose();
				}

				_items.Clear();
			}
		}
	}
}
