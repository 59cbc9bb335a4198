/*
 * Runs a progressive pick bonus where each pick either adds coins or adds a key, keeping running
 * totals in shared fields. InitializeStartMessage or CreateRestoreMessages must run first: they
 * set the pick budget from bonusMaxLevel and build _notSelectedIndexes from GetItemsCount. Each
 * response then removes the picked slot, spends a pick and updates _totalWin or _keysCount before
 * its message is built. On close, a reveal message and the finish message follow. Virtual hooks
 * for item count, key count, value formatting and config let subclasses change the board.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime;
using ValvoRix.Infrastructure;
using ValvoRix.Infrastructure.Helpers;
using BrivaRix.Common.Utils;
using MinigameEngine.Core.Messaging;
using MinigameEngine.Infrastructure.Messaging;
using Evtero;
using Evtero.Content;
using Evtero.Scene;
using Plugin.Common.Slot.Events;
using Plugin.MiniGame;
using Slots.Common.Plugin;
using Slots.Common.Plugin.Model;
using Slots.Common;
using Slots.Common.Utils;

namespace Plugin.Common.Minigame
{
	class MiniGame861 : MiniGamePluginV3
	{
		private int _picksTotal;
		/// <summary>
		/// Lowered before the pick message is built, so picksCount shows the count after the
		/// current pick.
		/// </summary>
		protected int _picksLeft;
		protected double _totalWin;
		private int _keysCount;

		/// <summary>
		/// Null until InitializeStartMessage or CreateRestoreMessages fills it with
		/// 0..GetItemsCount()-1. Ascending order is kept as picks are removed.
		/// </summary>
		private List<int> _notSelectedIndexes;

		public MiniGame861(GameService gameService, StartParams startParams)
			: base(1, 86, gameService, startParams)
		{
		}

		protected virtual int GetItemsCount()
		{
			return 5;
		}

		protected override string GetConfigFileName()
		{
			return  "progressive/config1.xml";
		}

		protected virtual int GetKeysCount()
		{
			return _keysCount;
		}

		protected virtual object GetFormattedValue(double value)
		{
			return value.ToShortenedString(3);
		}

		public override void Start()
		{
			base.Start();
			_eventAggregator.SendMessageAsync(new TopPanelEvents.TopPanelVisible(false));
		}

		public override void Stop()
		{
			base.Stop();
			_eventAggregator.SendMessageAsync(new TopPanelEvents.TopPanelVisible(true));
		}

		/// <summary>
		/// Empty override, so the base loading screen code does not run.
		/// </summary>
		public override void CreateLoadingScreen(SlotsGame game, IContentManager commonContentManager)
		{
		}

		protected override IEnumerable<IMessageCore> ConvertResponceToMessage(BonusLevelResponse response, int localSelection)
		{
			_notSelectedIndexes.Remove(response.userSelection);
			_picksLeft--;

			yield return GetNextRoundMessage(response);

			// Reveal and finish messages are sent only when this response closes the bonus. The
			// completion event goes out only if enumeration continues past the finish message.
			if (BonusGameState == BonusState.Closed)
			{
				yield return GetRoundFinishMessage(response);
                yield return new NextRoundMessage(MiniGameEngine.LastRoundIndex, GetFinishMessage(response));

                _eventAggregator.SendMessageAsync(new SlotEvents.ProgressiveBonusCompleted());
			}	
		}

		protected override IRoundMessage GetFinishMessage(BonusLevelResponse response, string formula = null)
		{
			var msg = base.GetFinishMessage(response, formula);
			msg.IsShare = false;

            msg.SetValue("totalWin", _totalWin);
            msg.SetValue("totalKeys", _keysCount);
			// E.g. _totalWin 0 gives "win_keys", coins with no keys give "win_coins", and coins
			// with keys give "default".
			msg.SetValue("winType", _totalWin < 1 ? "win_keys" : _keysCount == 0 ? "win_coins" : "default");

			return msg;
		}

		private void FillRoundInitMessage(IRoundMessage message, BonusLevelResponse response)
		{
			message.SetValue("winAmount", _totalWin);
			message.SetValue("picksCount", _picksLeft);
			message.SetValue("keysState", "keys" + GetKeysCount());
		}

		private IRoundMessage GetNextRoundMessage(BonusLevelResponse response)
		{
			var pickedOutMessage = new RoundMessage {Result = MessageResult.PickedOutIndexValue};

			// A positive levelAmount adds coins; zero or negative adds one key instead, e.g. 25
			// raises _totalWin by 25 and -1 raises _keysCount by 1.
			_totalWin += response.levelAmount > 0 ? response.levelAmount : 0;
			_keysCount += response.levelAmount > 0 ? 0 : 1;

			pickedOutMessage.SetValue("selectedIndex", response.userSelection);
			pickedOutMessage.SetValue("selectedValue", GetFormattedValue(response.levelAmount));
			// Zero counts as a key but still shows "win"; only negative values show "win_1".
			pickedOutMessage.SetValue("selectedState", response.levelAmount < 0 ? "win_1" : "win");
			pickedOutMessage.SetValue("keysState", "keys" + GetKeysCount());
			pickedOutMessage.SetValue("coinsState", response.levelAmount > 0 ? "anim" : "static");
			pickedOutMessage.SetValue("notSelectedIndexes", _notSelectedIndexes);
			pickedOutMessage.SetValue("picksCount", _picksLeft);
			pickedOutMessage.SetValue("winAmount", _totalWin);
			pickedOutMessage.SetValue("touchableState", _picksLeft > 0);
			return pickedOutMessage;
		}

		private IRoundMessage GetRoundFinishMessage(BonusLevelResponse response)
		{
			var roundFinishMessage = new RoundMessage {Result = MessageResult.RevealAllIndexes};

			var notSelectedValues = new List<object>();

			var states = new List<string>();

			// Hidden values are filled only after the last pick and when icons is present;
			// otherwise the lists are sent empty.
			if (_picksLeft == 0 && response.icons != null)
			{
				for (int i = 0; i < _notSelectedIndexes.Count; i++)
				{
					var no = _notSelectedIndexes[i];
					// Indexes are ascending, so once one is beyond icons, every later one is too.
					if (no >= response.icons.Count)
                        break;
                    notSelectedValues.Add(GetFormattedValue(response.icons[no]));
					states.Add(response.icons[no] < 0 ? "dim_1" : "dim");
				}
			}
			roundFinishMessage.SetValue("notSelectedIndexes", _notSelectedIndexes);
			roundFinishMessage.SetValue("notSelectedValues", notSelectedValues);
			roundFinishMessage.SetValue("notSelectedStates", states);
			return roundFinishMessage;
		}

		protected override INextRoundMessage CreateRestoreMessages(BonusLevelResponse bonusMessage)
		{
			var startMessage = new RoundMessage
			{
				Result = MessageResult.RestoreNotSelectedIndexesEnd,
			};

			// FillRoundInitMessage runs before restored picks are counted, so the start message
			// shows the full pick budget and the totals from before the restore.
			_picksLeft = _picksTotal = bonusMessage.bonusMaxLevel;
			FillRoundInitMessage(startMessage, bonusMessage);
			// icons holds one value per spent pick; e.g. bonusMaxLevel 5 with icons [10, -1]
			// leaves 3 picks, 10 in coins and 1 key.
			_picksLeft -= bonusMessage.icons.Count;
			var selectedIndexes = new List<int>();

			var values = new List<object>();

			var states = new List<string>();

			for (int i = 0; i < bonusMessage.icons.Count; i++)
			{
				// As with live picks, a zero or negative restored value adds a key rather than coins.
				if (bonusMessage.icons[i] <= 0)
				{
					_keysCount++;
				}
				else
				{
					_totalWin += bonusMessage.icons[i];
				}
				values.Add(GetFormattedValue(bonusMessage.icons[i]));
				states.Add(bonusMessage.icons[i] < 0 ? "win_1" : "win");
			}

			_notSelectedIndexes = Enumerable.Range(0, GetItemsCount()).ToList();
			// Each choice is cast to int, taken off the unselected list and echoed to the scene.
			for (int i = 0; i < bonusMessage.userChoices.Count; i++)
			{
                int index = (int) bonusMessage.userChoices [i];
				_notSelectedIndexes.Remove(index);
				selectedIndexes.Add(index);
			}

			var message = new RoundMessage
			{
				Result = MessageResult.RestoreSelectedIndexes,
			};
			message.SetValue("selectedIndexes", selectedIndexes);
			message.SetValue("selectedValues", values);
			message.SetValue("selectedStates", states);
			message.SetValue("winAmount", _totalWin);
			message.SetValue("picksCount", _picksLeft);

			message.SetValue("keysState", "keys" + GetKeysCount());

			message.SetValue("coinsState", _totalWin > 0 ? "anim" : "static");
			message.SelectionArgs = new SelectionEventArgs(selectedIndexes);

			// The rebuilt selection is queued in RestoreMessages, while the returned round-0
			// message carries the start state.
			RestoreMessages.Add(message);

			return new NextRoundMessage(0, startMessage);
		}

		protected override void InitializeStartMessage(IRoundMessage initMessage, BonusLevelResponse bonusMessage)
		{
			base.InitializeStartMessage(initMessage, bonusMessage);
			_picksTotal = _picksLeft =  bonusMessage.bonusMaxLevel;
			_notSelectedIndexes = Enumerable.Range(0, GetItemsCount()).ToList();
			FillRoundInitMessage(initMessage, bonusMessage);
		}

		protected override void OnRoundLoaded(object sender, EventArgs e)
		{
			base.OnRoundLoaded(sender, e);
			// When the bonus is already closed on load, the main sound object, if found, is sent
			// "mute".
			if (BonusGameState == BonusState.Closed)
			{
				var sounds = Scene.FindById<SceneObject>("sound_main");
				if (sounds != null)
				{
					sounds.PostStateMachineEventAsync("mute");
				}
			}
		}
	}
}
