/*
 * Runs a two-phase bonus: an intro pick sets the number of lives, then an arena in which each pick
 * either advances a step or counts a fail. The Converter delegate holds the current phase. It
 * starts as Intro and switches to Arena once the intro sequence is fully enumerated or an arena
 * restore is read. lives, fails and steps are shared counters reported by the arena messages, and
 * reaching nine steps (triumph) marks a big win.
 */
using MinigameEngine.Core.Messaging;
using System;
using System.Linq;
using System.Collections.Generic;
using MinigameEngine.Infrastructure.Messaging;
using Slots.Common.Plugin.Model;
using Slots.Common.Plugin;
using ValvoRix.Infrastructure.Helpers;
using Plugin.MiniGame;

namespace Plugin.Common.Minigame
{
	class MiniGame45 : MiniGamePluginV3
	{
		/// <summary>
		/// Current response handler; both live responses and restores go through it.
		/// </summary>
		Func<BonusLevelResponse, IEnumerable<IMessageCore>> Converter;
		const int triumph = 9;
		private int lives;
		private int fails;
		private int steps;
		private string Hearts { get { return string.Format("hearts_{0}_{1}", lives, fails); } }
		/// <summary>
		/// Rises every three steps: steps 1-3 give 0, 4-6 give 1, and 7-9 give 2.
		/// </summary>
		private int ShogunRage { get { return (steps - 1) / 3; } }
		private bool IsBigWin { get { return steps >= triumph; } }
		private string WinType { get { return IsBigWin ? "win" : "lose"; } }

		public MiniGame45(GameService gameService, StartParams startParams)
			: base(1, 45, gameService, startParams)
		{
			Converter = Intro;
		}

		protected override INextRoundMessage CreateRestoreMessages(BonusLevelResponse bonusMessage)
		{
			// An intro restore replays the intro through Converter, which also switches it to
			// Arena.
			if (bonusMessage.bonusRound == 0)//intro
			{
				RestoreMessages.AddRange(Converter(bonusMessage));
				return new NextRoundMessage(0, new RoundMessage());
			}
			else
			{
				var msg = ReadArenaRestore(bonusMessage);
				return new NextRoundMessage(1, msg);
			}
		}

		protected override IEnumerable<IMessageCore> ConvertResponceToMessage(BonusLevelResponse response, int localSelection)
		{
			return Converter(response);
		}

		IRoundMessage ReadArenaRestore(BonusLevelResponse restore)
		{
			var number = restore.GetAdditionalValue<int>("NUMBER_OF_ROOM");
			var fs = restore.GetAdditionalValueList<int>("FAILS");
			// Lives are read from the FAILS list at the room index.
			lives = fs[number];
			Converter = Arena;
			var msg = GetStartArenaMessage(restore);
			var zero = restore.icons;
			var first = restore.additionalIcons.ToList();
			// Pairs each past selection with its outcome value, and Zip stops at the shorter list;
			// replaying each pair through Arena rebuilds steps, fails and their messages.
			var zipped = zero.Zip(first, (s, v) => new
			{
				Selection = s,
				Value = (int)v
			});
			var bonuses = zipped.Select(x=> new BonusLevelResponse
			{
				userSelection = x.Selection,
				values = new List<int>
				{
					x.Value
				}
			});

			foreach (var bonus in bonuses)
			{
				RestoreMessages.AddRange(Converter(bonus));
			}

			return msg;
		}

		IEnumerable<IMessageCore> Intro(BonusLevelResponse response)
		{
			lives = response.icons[response.userSelection];
			var message = new RoundMessage
			{
				AllValues = response.icons.Cast<object>(),
				SelectionArgs = GetSelectionArgs(response.userSelection),
				Result = MessageResult.ItemAnimation
			};
			yield return message;
			yield return new NextRoundMessage(1, GetStartArenaMessage(response));
			// Runs only when the caller enumerates past the last message, as AddRange and foreach
			// do.
			Converter = Arena;
		}

		IRoundMessage GetStartArenaMessage(BonusLevelResponse response)
		{
			// Values are sorted ascending, e.g. 30,10,20 give StepValues 10,20,30 and StepIndexes
			// 0,1,2.
			var ordered = response.values.OrderBy(x => x);
			var steps = ordered.Select((x, index) => index);
			var message = new RoundMessage
			{
				Result = MessageResult.StartAnimation,
				Picks = lives + triumph
			};
			message.SetValue("Lives", lives);
			message.SetValue("StepIndexes", steps);
			message.SetValue("StepValues", ordered);
			return message;
		}

		IEnumerable<IMessageCore> Arena(BonusLevelResponse response)
		{
			var message = new RoundMessage();
			// A positive first value is a step forward; zero or less counts as a fail.
			if (response.values.First() > 0)
			{
				message.Result = MessageResult.ItemAnimation;
				++steps;
			}
			else
			{
				message.Result = MessageResult.FailAnimation;
				++fails;
			}
			message.SetValue("Hearts", Hearts);
			message.SetValue("Steps", steps);
			message.SetValue("ShogunIndex", ShogunRage);
			message.SelectionArgs = GetSelectionArgs(response.userSelection);
			yield return message;
			if (BonusGameState == ValvoRix.Infrastructure.BonusState.Closed)
			{
				StopMessagesQueue(true);
				ClearMessagesQuery();
				if (IsBigWin)
				{
					yield return new RoundMessage { Result = MessageResult.BigWinAnimation };
				}
				yield return GelLastArenaMessage(response);
				var winMsg = GetFinishMessage(response);
				winMsg.SetValue("WinType", WinType);
				yield return new NextRoundMessage(2, winMsg);
			}
		}

		IRoundMessage GelLastArenaMessage(BonusLevelResponse response)
		{
			// Each zIcon with a positive value dims as win, and every other one as lose.
			var dims = response.zIcons.Select(x => ((Icon)x).value > 0 ? "win" : "lose");
			var message = new RoundMessage { Result = MessageResult.FinishAnimation };
			message.SetValue("DimStates", dims);
			return message;
		}
	}
}
