/*
 * Runs a five-round bowling-style bonus in which each pick reveals an icon value, capped at ten
 * and read as knocked-down skittles: zero is a gutter, ten or more a strike. GetRoundMessages
 * turns one pick into an ordered animation sequence (throw, then fail or win with an optional
 * strike bonus, then finish, then the next round), and both live responses and restores feed it.
 * _multiplierValues and _roundIndex are shared state. The list holds one multiplier per round,
 * indexed by round minus one, and a strike doubles the current round's entry in place, so later
 * messages read the doubled value.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ValvoRix.Infrastructure;
using ValvoRix.Infrastructure.Helpers;
using MinigameEngine.Core.Messaging;
using MinigameEngine.Infrastructure.Messaging;
using Slots.Common.Plugin;
using Slots.Common.Plugin.Model;
using Plugin.MiniGame;

namespace Plugin.Common.Minigame
{
	public class MiniGame41 : MiniGamePluginV3
	{
		/// <summary>
		/// Pin total that serves as the cap on icon values, as the strike threshold, and as the
		/// initial scattering range 1..10 set by Init.
		/// </summary>
		private const int SkittlesCount = 10;
		private const int StrikeMultiplier = 2;
		/// <summary>
		/// One multiplier per round, indexed by roundIndex - 1; it must be set before Init runs,
		/// because Init indexes it directly.
		/// </summary>
		private List<int> _multiplierValues;
		/// <summary>
		/// One-based round number; it stays 1 until a restore overwrites it from bonusLevel.
		/// </summary>
		private int _roundIndex;

		public MiniGame41(GameService gameService, StartParams startParams)
			: base(1, 41 , gameService, startParams)
		{
			_roundIndex = 1;
		}

		protected override void InitializeStartMessage(IRoundMessage initMessage, BonusLevelResponse bonusMessage)
		{
			// A null response, as passed from OnUserSelection, keeps whatever multipliers were
			// stored earlier.
			if (bonusMessage != null)
			{
				_multiplierValues = bonusMessage.values;
			}
			Init(initMessage, _multiplierValues, _roundIndex);
		}

		protected override INextRoundMessage CreateRestoreMessages(BonusLevelResponse bonusMessage)
		{
			var startMessage = new RoundMessage();
			_roundIndex = bonusMessage.bonusLevel;
			_multiplierValues = bonusMessage.values;
			// A copy is passed so the start message's multiplier list is unaffected when a
			// replayed strike doubles an entry of _multiplierValues.
			Init(startMessage, new List<int>(_multiplierValues), _roundIndex);

			// Only the first stored choice is used; it indexes RESTORE_ICONS to find the skittles
			// count of the round being restored.
			var localSelection = bonusMessage.GetAdditionalValueList<int>("RESTORE_CHOISES")[0];
			var icons = bonusMessage.GetAdditionalValueList<int>("RESTORE_ICONS");
			var totalWin = (int)bonusMessage.amount;
			var sumLevelWin = (int)bonusMessage.levelAmount;
			var skittlesCount = GetSkittlesCount(icons[localSelection]);

			// The restore queue opens with a TotalAnimation copy of the start message, followed by
			// the replayed round sequence.
			RestoreMessages.Add(new RoundMessage(startMessage)
			{
				Result = MessageResult.TotalAnimation
			});

			foreach (var message in GetRoundMessages(localSelection, _roundIndex, skittlesCount, totalWin, sumLevelWin, icons))
			{
				RestoreMessages.Add(message);
			}

			SetRoundRestoreIndex(startMessage, _roundIndex);
			// The level win is subtracted because the replayed round shows it again, e.g. amount
			// 500 and levelAmount 120 start the display at 380.
			startMessage.TotalWin = totalWin - sumLevelWin;

			startMessage.Result = MessageResult.BonusDecision;

			return new NextRoundMessage(_roundIndex, startMessage)
			{
				PlayStartAnimation = false
			};
		}

		/// <summary>
		/// Convert response to messages queue for playing
		/// </summary>
		protected override IEnumerable<IMessageCore> ConvertResponceToMessage(BonusLevelResponse response, int localSelection)
		{
			var totalWin = (int)response.amount;
			var sumLevelWin = (int)response.levelAmount;
			var skittlesCount = GetSkittlesCount(response.icons[response.userSelection]);
			var userSelection = response.userSelection;

			// The round index comes from the engine's current round rather than from the response.
			foreach (var message in GetRoundMessages(userSelection, MiniGameEngine.CurrentRoundIndex, skittlesCount, totalWin, sumLevelWin, response.icons))
			{
				yield return message;
			}

			if (BonusGameState == BonusState.Closed)
			{
				// Round 6 lies past the last playable round (5); the finish message is appended
				// only once the bonus is closed.
				yield return new NextRoundMessage(6, GetFinishMessage(response));
			}
		}

		protected override IRoundMessage GetFinishMessage(BonusLevelResponse response, string formula = null)
		{
			var message = base.GetFinishMessage(response, formula);
			SetSoundState(message, -1);
			return message;
		}

		protected override void OnUserSelection(object sender, SelectionEventArgs e)
		{
			// Round 0 has no response to convert, so the start message is pushed, filled with the
			// current round's multipliers, and then announced as round 1.
			if (MiniGameEngine.CurrentRoundIndex == 0) //start round
			{
				var startMessage = new RoundMessage();
				MiniGameEngine.ProceedMessage(startMessage, false);
				InitializeStartMessage(startMessage, null);
				MiniGameEngine.ProceedMessage(new NextRoundMessage(1, startMessage), false);
				return;
			}
			base.OnUserSelection(sender, e);
		}

		/// <summary>
		/// Lazily yields, in order: the throw message; a fail message for a gutter, or a win
		/// message preceded by a big-win message on a strike; the finish message; and, unless the
		/// round was a gutter or round 5, the next round's decision message. Because this is an
		/// iterator, the strike doubling happens only when the sequence is enumerated.
		/// </summary>
		private IEnumerable<IMessageCore> GetRoundMessages(int userSelection, int roundIndex, int skittlesCount, int totalWin, int levelAmount, IList<int> icons)
		{
			var isGutter = IsGutter(skittlesCount);
			var isStrike = IsStrike(skittlesCount);

			IRoundMessage roundMessage = new RoundMessage
			{
				Result = MessageResult.SelectAnimation,
				SelectionArgs = GetSelectionArgs(userSelection)
			};
			SetRoundBallMove(roundMessage, isGutter);
			SetRoundSkittlesCount(roundMessage, skittlesCount);
			SetRoundBoomState(roundMessage, isGutter);
			SetRoundInstructionState(roundMessage, skittlesCount);
			SetRoundBallSound(roundMessage, skittlesCount);
			yield return roundMessage;

			if (isGutter)
			{
				yield return GetLooseRoundMessage();
			}
			else
			{
				if (isStrike)
				{
					yield return GetBigWinRoundMessage(roundIndex);
					yield return GetWinRoundMessage(userSelection, totalWin, levelAmount, skittlesCount);
				}
				else 
				{
					yield return GetWinRoundMessage(userSelection, totalWin, levelAmount, skittlesCount);
				}
			}

			roundMessage = GetFinishMessage(totalWin);
			SetRoundFinishStates(roundMessage, icons, isGutter);
			yield return roundMessage;

			// A gutter ends the game, and round 5 has no successor; e.g. a 7-pin throw in round 3
			// yields the round 4 message.
			if (roundIndex < 5 && !isGutter)
			{
				yield return GetNextRoundMessage(roundIndex + 1, totalWin);
			}
		}

		private IRoundMessage GetWinRoundMessage(int userSelection, int totalWin, int roundWin, int skittlesCount)
		{
			// TotalWin is set after the base helper builds the message, so the message carries the
			// running total.
			var roundMessage = GetRoundMessage(totalWin, 1, roundWin, userSelection);
			SetRoundSkittlesCount(roundMessage, skittlesCount);
			roundMessage.TotalWin = totalWin;
			roundMessage.Result = MessageResult.ItemAnimation;
			return roundMessage;
		}

		private IRoundMessage GetBigWinRoundMessage(int roundIndex)
		{
			var message = new RoundMessage
			{
				Result = MessageResult.BigWinAnimation
			};
			// Mutates shared state: a multiplier of 3 in round 2 becomes 6, and
			// GetNextRoundMessage then sends the doubled list.
			_multiplierValues[roundIndex - 1] *= StrikeMultiplier;
			message.SetValue("NewMultiplier", _multiplierValues[roundIndex - 1]);
			return message;
		}

		private IRoundMessage GetLooseRoundMessage()
		{
			return new RoundMessage
			{
				Result = MessageResult.FailAnimation
			}; // fail ball animation
		}

		private IRoundMessage GetFinishMessage(int totalWin)
		{
			return new RoundMessage
			{
				Result = MessageResult.FinishAnimation,
				TotalWin = totalWin
			};
		}

		private INextRoundMessage GetNextRoundMessage(int nextRoundIndex, int totalWin)
		{
			var nextRoundMessage = new RoundMessage
			{
				Result = MessageResult.BonusDecision,
				TotalWin = totalWin
			};
			Init(nextRoundMessage, _multiplierValues, nextRoundIndex);
			// Sound levels are zero-based, so round 2 plays level_1.
			SetSoundState(nextRoundMessage, nextRoundIndex - 1);
			return new NextRoundMessage(nextRoundIndex, nextRoundMessage);
		}

		private void Init(IRoundMessage initMessage, List<int> multiplierValues, int roundIndex)
		{
			SetRoundMultiplierValue(initMessage, multiplierValues[roundIndex - 1]);
			SetRoundMultipliers(initMessage, multiplierValues);
			SetRoundScatteringCount(initMessage, SkittlesCount);
			SetRoundRestoreIndex(initMessage, roundIndex);
		}

		/// <summary>
		/// A closed bonus gets "empty"; otherwise the state is level_N for the given index.
		/// </summary>
		private void SetSoundState(IRoundMessage message, int roundIndex)
		{
			var state = "empty";
			if (BonusGameState != BonusState.Closed)
			{
				state = string.Format("level_{0}", roundIndex);
			}
			message.SetValue("SoundState", state);
		}

		/// <summary>
		/// Caps the value at SkittlesCount: 14 becomes 10, while 7 stays 7.
		/// </summary>
		private int GetSkittlesCount(int value)
		{
			if (value >= SkittlesCount)
			{
				return SkittlesCount;
			}
			return value;
		}

		private string GetBallState(int count)
		{
			// Strike is checked first; any count from 1 to 9 maps to "x".
			if (IsStrike(count))
			{
				return "strike";
			}
			if (IsGutter(count))
			{
				return "gutter";
			}
			return "x";
		}

		private void SetRoundMultiplierValue(IRoundMessage message, int multiplier)
		{
			message.SetValue("Multiplier", multiplier);
		}

		private void SetRoundMultipliers(IRoundMessage initMessage, List<int> values)
		{
			initMessage.SetValue("MultiplierValues", values);
		}

		private void SetRoundSkittlesCount(IRoundMessage message, int count)
		{
			message.SetValue("SkittlesCount", count);
			// Keeps Scattering in step with the skittles count.
			SetRoundScatteringCount(message, count);
		}

		private static void SetRoundScatteringCount(IRoundMessage message, int count)
		{
			// Emits 1..count, e.g. 4 gives 1,2,3,4; a count of 0 gives an empty sequence.
			message.SetValue("Scattering", Enumerable.Range(1, count));
		}

		private void SetRoundBoomState(IRoundMessage message, bool isGutter)
		{
			message.SetValue("BoomState", isGutter ? "none" : "boom");
		}

		private void SetRoundInstructionState(IRoundMessage message, int skittlesCount)
		{
			message.SetValue("Instruction", GetBallState(skittlesCount));
		}

		private void SetRoundFinishStates(IRoundMessage message, IList<int> values, bool isGutter)
		{
			// Maps every icon to its ball state, e.g. icons 0, 4, 12 give gutter, x, strike; the
			// raw icons go to OtherValues.
			var otherStates = values.Select(GetBallState);
			message.SetValue("OtherStates", otherStates);
			// On a gutter, Hide carries the state sequence; otherwise it is the string "hide".
			message.SetValue("Hide", isGutter ? otherStates : "hide");
			message.SetValue("HidePopup", isGutter ? Enumerable.Empty<object>() : "empty");
			message.OtherValues = values.Cast<object>();
		}

		private void SetRoundRestoreIndex(IRoundMessage message, int roundIndex)
		{
			// Round 1 gives an empty array, and round 3 gives [2].
			var restoreIndex = roundIndex - 1;
			message.SetValue("RestoreIndex", restoreIndex > 0 ? new[]
			{
				restoreIndex
			} : new int[0]);
		}

		private void SetRoundBallMove(IRoundMessage message, bool isGutter)
		{
			message.SetValue("BallMove", isGutter ? "fail" : "win");
		}

		private void SetRoundBallSound(IRoundMessage message, int skittlesCount)
		{
			var soundName = "win";
			if (IsStrike(skittlesCount))
			{
				soundName = "strike";
			}
			else if (IsGutter(skittlesCount))
			{
				soundName = "fall";
			}
			message.SetValue("BallSound", soundName);
		}

		private bool IsStrike(int count)
		{
			return count >= SkittlesCount;
		}

		private bool IsGutter(int count)
		{
			return count == 0;
		}
	}
}
