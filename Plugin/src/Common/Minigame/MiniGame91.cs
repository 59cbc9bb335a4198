/*
 * Runs a picks bonus in which each pick reveals either coins or extra picks, with negative server
 * values meaning extra picks. The intro pick sets the starting number of picks. The pick round
 * opens only when the scene's "start" button is clicked, and that click also switches Converter
 * from Intro to Stage. Stage keeps _picksCount and _selectedIndexes current on every pick, and a
 * restore rebuilds both from the earlier picks in the response. When the bonus closes, every
 * unpicked cell is shown dimmed before the finish round.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MinigameEngine;
using Evtero;
using Evtero.SceneV2.Widgets;
using MinigameEngine.Core.Messaging;
using MinigameEngine.Infrastructure.Messaging;
using Slots.Common.Plugin.Model;
using Slots.Common.Plugin;
using Plugin.MiniGame;
using ValvoRix.Infrastructure;
using ValvoRix.Infrastructure.Helpers;

namespace Plugin.Common.Minigame
{
	class MiniGame91 : MiniGamePluginV3
	{
		private Func<BonusLevelResponse, IEnumerable<IMessageCore>> Converter;

		private static class Rounds
		{
			public const int Pick = 1;
		}

		private AbstractButton _startGameBtn;
		private int _picksCount;
		private List<int> _selectedIndexes = new List<int>();

		private const int MAX_PICKS_COUNT = 16;

		private const string StatePicks = "win_picks";
		private const string StateCoins = "win_coins";
		private const string StateDimPicks = "dim_picks";
		private const string StateDimCoins = "dim_coins";
		private const string ParamWinAmount = "WinAmount";
		private const string ParamTotalWinAmount = "TotalWinAmount";

		public MiniGame91(GameService gameService, StartParams startParams) :
			base(1, 91, gameService, startParams)
		{
			Converter = Intro;
		}

		protected override void OnUserSelection(object sender, SelectionEventArgs e)
		{
			// Selections in round 0 hook the start button; the handler unhooks itself on its first
			// click.
			if (MiniGameEngine.CurrentRoundIndex == 0)
			{
				_startGameBtn = MiniGameEngine.CurrentRound.Scene.BFSearch<AbstractButton>("start");
				_startGameBtn.Clicked += OnStartGameBtnClicked;
			}

			base.OnUserSelection(sender, e);
		}

		private void OnStartGameBtnClicked()
		{
			_startGameBtn.Clicked -= OnStartGameBtnClicked;
			IRoundMessage initMessage = new RoundMessage
			{
				Result = MessageResult.LoadScene,
				TotalWin = 0
			};
			initMessage.SetValue("UserPicks", _picksCount);
			initMessage.Picks = MAX_PICKS_COUNT;

			// The pick round is loaded directly through the engine rather than from a server
			// response, and later responses go to Stage.
			MiniGameEngine.ProceedMessage(new NextRoundMessage(Rounds.Pick, initMessage), false);
			Converter = Stage;
		}

		protected override INextRoundMessage CreateRestoreMessages(BonusLevelResponse bonusMessage)
		{
			int numberOfRoom = bonusMessage.GetAdditionalValue("NUMBER_OF_ROOM", 0);
			var fails = bonusMessage.GetAdditionalValueList<int>("FAILS");
			// The starting picks are the FAILS entry at the NUMBER_OF_ROOM index, which defaults
			// to 0.
			_picksCount = fails[numberOfRoom];

			var icons = bonusMessage.icons;
			var values = bonusMessage.values;

			Converter = Stage;

			RoundMessage restoreMessage;

			if (icons != null && values != null)
			{
				const int RestorePicksParameters = 9;
				restoreMessage = new RoundMessage()
				{
					Result = (MessageResult)RestorePicksParameters
				};

				var states = new string[values.Count];
				var restoreValues = new int[values.Count];
				// Each earlier pick costs one pick, and a negative value adds its absolute value
				// back: starting with 5 picks, values [-3, 20] leave 6, with states ["win_picks",
				// "win_coins"] and values [3, 20].
				for (int i = 0; i < values.Count; i++)
				{
					_picksCount--;
					states[i] = values[i] < 0 ? StatePicks : StateCoins;
					if (values[i] < 0)
					{
						restoreValues[i] = values[i] * -1;
						_picksCount += restoreValues[i];
					}
					else
					{
						restoreValues[i] = values[i];
					}
				}

				restoreMessage.AllValues = restoreValues.Cast<object>();
				restoreMessage.SelectionArgs = new SelectionEventArgs(icons);
				_selectedIndexes.AddRange(icons);
				restoreMessage.States = states;

				RestoreMessages.Add(restoreMessage);
			}

			restoreMessage = new RoundMessage()
			{
				Result = MessageResult.RestartRound,
				TotalWin = (int)bonusMessage.amount
			};
			restoreMessage.SetValue("UserPicks", _picksCount);
			// Cells still open: 16 minus the picks already made, or all 16 when there are no
			// values.
			restoreMessage.Picks = MAX_PICKS_COUNT - (values == null ? 0 : values.Count);
			restoreMessage.SelectionArgs = new SelectionEventArgs(0);
			restoreMessage.SelectionArgs.RestoreDefaults = true;

			return new NextRoundMessage(Rounds.Pick, restoreMessage);
		}

		protected override IEnumerable<IMessageCore> ConvertResponceToMessage(BonusLevelResponse response, int localSelection)
		{
			return Converter(response);
		}

		private IEnumerable<IMessageCore> Intro(BonusLevelResponse response)
		{
			IRoundMessage message = new RoundMessage
			{
				Result = MessageResult.PlayAnimation,
				AllValues = response.icons.Cast<object>()
			};
			_picksCount = response.icons[response.userSelection];
			message.SelectionArgs = GetSelectionArgs(response.userSelection);

			yield return message;
		}

		private IEnumerable<IMessageCore> Stage(BonusLevelResponse response)
		{
			var message = new RoundMessage();

			double totalAmount = response.amount;
			double losedAmount = response.levelAmount;

			_picksCount--;
			// Sent after the pick is deducted but before any extra picks are added; in the
			// extra-picks branch, TotalWinAmount carries the new total.
			message.SetValue("UserPicks", _picksCount);
			message.SelectionArgs = GetSelectionArgs(response.userSelection);
			_selectedIndexes.Add(response.userSelection);

			// A positive levelAmount is coins. Zero or below means extra picks: with 4 picks and
			// levelAmount -2, UserPicks reads 3 and the total becomes 5.
			if (losedAmount > 0)
			{
				message.Result = MessageResult.PlayAnimation;
				message.SetValue(ParamWinAmount, losedAmount);
				message.SetValue(ParamTotalWinAmount, totalAmount);
			}
			else
			{
				message.Result = MessageResult.LoadNextRound;
				// The cast applies to losedAmount before negation, so any fraction is dropped.
				int addedPicks = (int)losedAmount * -1;
				_picksCount += addedPicks;
				message.SetValue(ParamWinAmount, addedPicks);
				message.SetValue(ParamTotalWinAmount, _picksCount);
			}

			yield return message;

			if (BonusGameState == BonusState.Closed)
			{
				StopMessagesQueue(true);
				ClearMessagesQuery();
				yield return FinishMessage(response);
				yield return new RoundMessage { Result = MessageResult.StopAutoStart };
				yield return new NextRoundMessage
					(MiniGameEngine.LastRoundIndex, GetFinishMessage(response, BonusHelper.GetFinishFormula(response.totalWin, response.totalbet)));
			}
		}

		private IMessageCore FinishMessage(BonusLevelResponse response)
		{
			IRoundMessage message = new RoundMessage()
			{
				Result = MessageResult.ShowAllValues,
				SelectionArgs = GetSelectionArgs(response.userSelection)
			};

			// Both arrays are sized to the unpicked cells, which holds only while every selected
			// index is distinct and within icons.
			var states = new string[response.icons.Count - _selectedIndexes.Count];
			var values = new int[response.icons.Count - _selectedIndexes.Count];
			for (int i = 0, k = 0; i < response.icons.Count; i++)
			{
				if (_selectedIndexes.Contains(i))
					continue;
				if (response.icons[i] < 0)
				{
					values[k] = response.icons[i] * -1;
					states[k] = StateDimPicks;
				}
				else
				{
					values[k] = response.icons[i];
					states[k] = StateDimCoins;
				}
				k++;
			}

			message.States = states;
			message.AllValues = values.Cast<object>();

			return message;
		}
	}
}
