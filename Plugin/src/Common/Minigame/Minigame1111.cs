/*
 * Runs an eight-slot pick bonus. It fills the start message, rebuilds a resumed session from
 * stored picks, and turns each pick response into scene messages. _notSelectedIndexes starts as
 * 0..7 and loses each restored or live pick, so when the bonus closes it lists the slots left to
 * reveal. Pick values arrive signed: the sign chooses the result, and only absolute values are
 * shown. On close, the pick message is followed by a reveal-all message and then the finish
 * message on the last round.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MinigameEngine.Core.Messaging;
using MinigameEngine.Infrastructure.Messaging;
using ValvoRix.Infrastructure;
using ValvoRix.Infrastructure.Helpers;
using Evtero;
using Evtero.Content;
using Evtero.Scene;
using Newtonsoft.Json;
using Plugin.Common.Slot.Events;
using Plugin.MiniGame;
using Slots.Common.Plugin;
using Slots.Common.Plugin.Model;
using BrivaRix.Common.Utils;
using Slots.Common;

namespace Plugin.Common.Minigame
{
	class MiniGame1111 : MiniGamePluginV3
	{
		private const int PICKS_COUNT = 8;
		private const string SELECTED_INDEXES_KEY = "USER_CHOISE_IN_NEW_LEWEL";
		private const string SELECTED_VALUES_KEY = "RESTORE_ICONS";
		
		/// <summary>
		/// Built once per instance and never refilled. Remove on an absent or already removed index
		/// does nothing.
		/// </summary>
		private List<int> _notSelectedIndexes = Enumerable.Range(0, PICKS_COUNT).ToList();

		public MiniGame1111(GameService gameService, StartParams startParams)
			: base(1, 111, gameService, startParams)
		{
		}

		protected override string GetConfigFileName()
		{
            return "progressive/config.xml";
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

		protected override void InitializeStartMessage(IRoundMessage initMessage, BonusLevelResponse bonusMessage)
		{
			base.InitializeStartMessage(initMessage, bonusMessage);
			initMessage.Picks = PICKS_COUNT;
			// The opening totalWin is the raw bonusWinSum, while the restore messages send
			// bonusWinSum times multiplayer.
			initMessage.SetValue("multiplier", bonusMessage.multiplayer);
			initMessage.SetValue("totalWin", bonusMessage.bonusWinSum);
		}

		protected override INextRoundMessage CreateRestoreMessages(BonusLevelResponse bonusMessage)
		{
			var startMessage = new RoundMessage
			{
				Result = MessageResult.RestoreSelectedIndexes
			};

			// Both lists are read from the stored extra values under the keys above. The values
			// are made absolute in place before they are sent.
			var selectedIndexes = bonusMessage.GetAdditionalValueList<int>(SELECTED_INDEXES_KEY);
			var selectedValues = bonusMessage.GetAdditionalValueList<int>(SELECTED_VALUES_KEY);

			for (int i = 0; i < selectedIndexes.Count; i++)
			{
				_notSelectedIndexes.Remove(selectedIndexes[i]);
			}

			for (int i = 0; i < selectedValues.Count; i++)
			{
				selectedValues[i] = Math.Abs(selectedValues[i]);
			}

			// With no stored picks the tooltip asks for a pick; otherwise it shows the keep state.
			startMessage.SetValue("tooltipState", selectedIndexes.Count == 0 ? "pick" : "keep");
			startMessage.SetValue("multiplier", bonusMessage.multiplayer);
			startMessage.SetValue("totalWin", bonusMessage.bonusWinSum*bonusMessage.multiplayer);
			startMessage.SetValue("selectedIndexes", selectedIndexes);
			startMessage.SetValue("selectedValues", selectedValues);
			startMessage.SelectionArgs = new SelectionEventArgs(selectedIndexes);

			RestoreMessages.Add(startMessage);
			
			var restoreStartMessage = new RoundMessage
			{
				Result = MessageResult.RestoreNotSelectedIndexesEnd,
				Picks = PICKS_COUNT	
			};

			restoreStartMessage.SetValue("multiplier", bonusMessage.multiplayer);
			restoreStartMessage.SetValue("totalWin", bonusMessage.bonusWinSum * bonusMessage.multiplayer);			

			return new NextRoundMessage(0, restoreStartMessage);
		}

		protected override IEnumerable<IMessageCore> ConvertResponceToMessage(BonusLevelResponse response, int localSelection)
		{
			var index = response.userSelection;
			// When icons holds one value, that value is this pick; otherwise icons is indexed by
			// slot, which the reveal loop below also depends on.
			var pick = response.icons.Count > 1 ? response.icons[index] : response.icons[0];

			// Removed before the reveal loop so the slot just picked is not revealed again.
			_notSelectedIndexes.Remove(index);

			var selectedMessage = new RoundMessage();

			selectedMessage.SetValue("selectedIndex", index);
			selectedMessage.SetValue("selectedValue", Math.Abs(pick));

			// The sign of the value chooses the result: e.g. -3 shows 3 as lost, 0 means win all,
			// and 5 is a regular pick.
			if (pick < 0)
			{
				selectedMessage.Result = MessageResult.RestoreSelectedIndexLost;	
			}
			else if (pick == 0)
			{
				selectedMessage.Result = MessageResult.RestoreSelectedIndexWinAll;
			}
			else
			{
				selectedMessage.Result = MessageResult.RestoreSelectedIndex;
			}

			if (BonusGameState == BonusState.Closed)
			{
				var notSelectedValues = new List<int>();
				var states = new List<string>();

				for (int i = 0; i < _notSelectedIndexes.Count; i++)
				{
					var no = _notSelectedIndexes[i];

					var value = response.icons[no];
					notSelectedValues.Add(Math.Abs(value));

					// Negative hidden values get "pick" after a regular pick and "pick_restore"
					// after a lost or win-all pick. Zero shows "win_all" and a positive value
					// shows "multi".
					var pickState = selectedMessage.Result == MessageResult.RestoreSelectedIndex ? "pick" : "pick_restore";

					states.Add(value < 0 ? pickState : value == 0 ? "win_all" : "multi");
				}

				selectedMessage.SetValue("notSelectedIndexes", _notSelectedIndexes);
				selectedMessage.SetValue("notSelectedValues", notSelectedValues);
				selectedMessage.SetValue("notSelectedStates", states);
			}
			selectedMessage.SetValue("multiplier", response.multiplayer);
			// Once closed, the response's totalWin is used; while open, the running amount times
			// multiplayer.
			selectedMessage.SetValue("totalWin", BonusGameState == BonusState.Closed
				? response.totalWin
				: response.amount*response.multiplayer);
			selectedMessage.SelectionArgs = GetSelectionArgs(response.userSelection);
												  

			yield return selectedMessage;

			// The completion event after the last yield is sent only if enumeration continues past
			// the finish message.
			if (BonusGameState == BonusState.Closed)
			{
				var finisMsg = GetFinishMessage(response, GetFormula(response));
				// Only a win-all pick (value 0) ends as "win"; any other closing pick is "lose".
				finisMsg.SetValue("resultState", pick == 0 ? "win" : "lose");
				var bm = new RoundMessage {Result = MessageResult.RevealAllIndexes};
				yield return bm;
				yield return new NextRoundMessage(MiniGameEngine.LastRoundIndex, finisMsg);
				_eventAggregator.SendMessageAsync(new SlotEvents.ProgressiveBonusCompleted());
			}
		}

		private string GetFormula(BonusLevelResponse response)
		{
			// The first figure is recovered by division, e.g. totalWin 300 with multiplayer 3
			// gives 100, 3 and 300.
			return string.Format("{0} X {1} = {2}",
				StringFormater.StringSeparatedByCommaFromNumber(response.totalWin/(double) response.multiplayer),
				StringFormater.StringSeparatedByCommaFromNumber(response.multiplayer),
				StringFormater.StringSeparatedByCommaFromNumber(response.totalWin));
		}
	}
}
