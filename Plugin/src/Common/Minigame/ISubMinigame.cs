/*
 * Internal contract for a sub minigame. It builds round messages from a bonus level response and a
 * selection, prepares the start and final messages, rebuilds a restore message with a selection
 * lookup by index, and answers BreakSelection for each selection.
 */
using System.Collections.Generic;
using Slots.Common.Plugin.Model;
using MinigameEngine.Infrastructure.Messaging;
using System;

namespace Plugin.Common.Minigame
{
	interface ISubMinigame
	{
		IEnumerable<IMessageCore> GetRoundMessages(BonusLevelResponse response, SelectionEventArgs selectionEventArgs);
		IMessageCore PrepareFinalMessage(IRoundMessage finalMessage);
		INextRoundMessage GetRestoreMessage(BonusLevelResponse bonusMessage, List<IMessageCore> restoreMessages, Func<int, SelectionEventArgs> getSelectionArgs);
		void InitializeStartMessage(IRoundMessage initMessage);
		bool BreakSelection(int selection);
	}
}
