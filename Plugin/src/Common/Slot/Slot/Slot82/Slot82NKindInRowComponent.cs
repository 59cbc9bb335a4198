/*
 * Sends a FiveOfKinde message when a base-game spin has a win line whose weighted length reaches
 * five. Icons 13 to 17 count as two each. It only runs if the mega, big and custom extra win
 * components have no pending message. The awaiter gains a reference before the message is sent.
 */
using System.Linq;
using System.Collections.Generic;
using ReelsEngine;
using static Plugin.Common.Slot.Events.ExtraWinEvents;
using Slots.Common.Plugin.Model;

namespace Plugin.Common.Slot.Slot.Slot82
{
	internal class Slot82NKindInRowComponent : BaseExtraWinComponent
	{
		private readonly List<int> _doubleIconIndexes = new List<int>() { 13, 14, 15, 16, 17 };

		private int _slotColumnsCount;

		private const int MIN_COUNT_OF_KIND = 5;

		public override void Load(LoadContext context)
		{
			base.Load(context);
			_slotColumnsCount = context.SlotParams.SlotColumns;
		}

		public override void Run(Awaiter<bool> awaiter)
		{
			if (_responseWrapper == null || _responseWrapper.SpinResult == null)
			{
				return;
			}
			var lines = _responseWrapper.SpinResult.winLines;
			if (lines == null)
			{
				return;
			}

			// Spins whose result carries any free spins are skipped.
			if (!CanRun || _responseWrapper.SpinResult.freeSpins != 0)
			{
				return;
			}
			// Only lines with more than three positions are checked. For example, four positions
			// holding one icon 14 count 3 + 2 = 5 and trigger.
			var licons = lines.Where((winLineResult) => winLineResult.icons.Count > 3).Select((winLineResult) => winLineResult.icons).ToList();
			if (licons.Count == 0)
			{
				return;
			}
			int maxCountKind = 0;
			foreach (var lineIndexes in licons)
			{
				int count = 0;
				foreach (var index in lineIndexes)
				{
					// Positions are row-major. With 5 columns, position 7 is column 2 of row 1,
					// read as viewReels[1][2].
					var i = index % _slotColumnsCount;
					var j = index / _slotColumnsCount;
					var icon = _responseWrapper.SpinResult.viewReels[j][i];
					count += _doubleIconIndexes.Contains(icon) ? 2 : 1;
				}
				if (maxCountKind < count) maxCountKind = count;
			}

			if (maxCountKind >= MIN_COUNT_OF_KIND)
			{
				awaiter.AddRef();
				MachineEnvironment.EventAggregator.SendMessage<FiveOfKinde>(new FiveOfKinde(awaiter));
			}
		}

		private bool CanRun
		{
			get
			{
				// The ?? chain stops at the first non-null message, so this is true only when all
				// three components return null.
				return
					   (CommunicationComponentsManager.GetMessage("MegaWinComponent") ??
					   CommunicationComponentsManager.GetMessage("BigWinComponent") ??
					   CommunicationComponentsManager.GetMessage("CustomExtraWinComponent")) == null;
			}
		}
	}
}
