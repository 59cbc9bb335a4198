/*
 * Wraps DefaultIconEnumerator so reels can hold multi-row super symbols and hidden rows get filler
 * icons. Reads through GetNext and GetInitial go through GetCorrectedTape, which returns a random
 * filler id for rows past the visible ones. Inside a run of a super symbol it returns -1 for the
 * inner cells and the symbol's complex index for the closing cell. Win-frame positions recorded by
 * SetMappedWinIndex trigger extra drawable rewrites through SymbolPlacementSystem, which must be
 * assigned before those paths run. The remaining setters forward unchanged to the inner
 * enumerator.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Evtero;
using ReelsEngine;
using ReelsEngine.Systems;

namespace Plugin.Common.Slot.Slot.Slot75
{
	internal class WildQueensIconEnumerator : IIconEnumerator, ISymbolPlacementSystemAware
	{
		#region Public methods

		public WildQueensIconEnumerator(DefaultIconEnumerator enumerator, IGraphicsSlotParams slotParams, Func<int> upperCorrectionFunc)
		{
			// Filler for positions past the visible rows is on by default; the getter is private,
			// so only outside code can switch it off.
			CheckUpper = true;
			_enumerator = enumerator;
			_slotParams = slotParams;
			_upperCorrectionFunc = upperCorrectionFunc;
			// One slot per column, and each stays null until SetMappedWinIndex records a
			// bottom-row win index for that reel.
			_mappedStartWinFrame = new uint?[_slotParams.SlotColumns];
		}

		public bool CheckUpper
		{
			private get;
			set;
		}

		public SymbolPlacementSystem SymbolPlacementSystem { get; set; }

		#endregion Public methods

		#region Other public methods

		public int GetNext(int reel, uint index)
		{
			return GetCorrectedTape(reel, index, _enumerator.GetNext);
		}

		public int GetInitial(int reel, uint index)
		{
			return GetCorrectedTape(reel, index, _enumerator.GetInitial);
		}

		#endregion Other public methods

		#region Other private methods

		private void FixLongIconsUnderWinFrame(int iconId, int reel, uint index)
		{
			// Reads the previous position from the inner enumerator directly, without the
			// super-symbol correction.
			var previous = _enumerator.GetNext(reel, index - 1);
			if (previous != iconId && _slotParams.SuperSymbols.Any(x => x.Index == previous))
			{
				SymbolPlacementSystem.SetDrawableId(previous, reel, index);
			}
		}

		/// <summary>
		/// Only bottom-row calls (line SlotRows - 1) record the index and rewrite the cells above
		/// it. Other lines are just forwarded.
		/// </summary>
		public void SetMappedWinIndex(int reel, int line, uint enumerationId)
		{
			if (reel < _mappedStartWinFrame.Length && line == _slotParams.SlotRows - 1)
			{
				_mappedStartWinFrame[reel] = enumerationId;
			}
			_enumerator.SetMappedWinIndex(reel, line, enumerationId);
			var maxReelLine = _slotParams.SlotRows - 1;
			if (line == maxReelLine)
			{
				// Walks upward from the win index. With 3 rows, i = -1 compares positions id and
				// id-1, and i = -2 compares id-1 and id-2.
				for (int i = -1; i >= -maxReelLine; i--)
				{
					var previousNext = GetNext(reel, (uint)(enumerationId + i + 1));
					var next = GetNext(reel, (uint)(enumerationId + i));
					// When both corrected ids are at most MAX_ICONS_COUNT, and -1 from an inner
					// super-symbol cell counts, the upper cell's drawable is replaced by a fresh
					// random filler id.
					if (previousNext <= WildQueensHelper.MAX_ICONS_COUNT && next <= WildQueensHelper.MAX_ICONS_COUNT)
						SymbolPlacementSystem.SetDrawableId(_upperCorrectionFunc(), reel, (uint) (enumerationId + i));
				}
			}
		}

		private int GetCorrectedTape(int reel, uint index, Func<int, uint, int> func)
		{
			// Any position at or beyond SlotRows gets the random filler without asking the inner
			// enumerator.
			if (index >= _slotParams.SlotRows && CheckUpper)//last symbols
				return _upperCorrectionFunc();

			var iconId = func(reel, index);
			var symbol = _slotParams.SuperSymbols.FirstOrDefault(s => s.Index == iconId);
			if (symbol != null)
			{
				uint i = 0;
				// Counts how many following positions repeat the same super symbol id.
				while (func(reel, index + i + 1) == iconId)
					i++;

				// A run of 3 cells with Height 3 at indexes 4 to 6 gives i = 2 at index 4 and i =
				// 1 at index 5, so both return -1. At index 6, i = 0 and the previous cell
				// matches, so it returns ComplexIndex. A lone occurrence returns its plain id.
				if (i % symbol.Height > 0)
					return -1;

				if (index > 0 && func(reel, index - 1) == iconId)
					return symbol.ComplexIndex;
			}
			else if (reel < _mappedStartWinFrame.Length && _mappedStartWinFrame[reel] == index)
			{
				FixLongIconsUnderWinFrame(iconId, reel, index);
			}

			return iconId;
		}

		#endregion Other private methods

		#region Private fields

		private readonly DefaultIconEnumerator _enumerator;
		private readonly IGraphicsSlotParams _slotParams;
		private readonly Func<int> _upperCorrectionFunc;

		private readonly uint?[] _mappedStartWinFrame;
		#endregion Private fields

		public void SetInitialReels(List<List<int>> initialReels)
		{
			_enumerator.SetInitialReels(initialReels);
		}

		public void SetSpinedReels(List<List<int>> spinedReels)
		{
			_enumerator.SetSpinedReels(spinedReels);
		}

		public void SetWinTapes(int reel, IEnumerable<int> tapes)
		{
			_enumerator.SetWinTapes(reel, tapes);
		}

		public void SetWinIndex(int reel, int line, int winIndex)
		{
			_enumerator.SetWinIndex(reel, line, winIndex);
		}
	}
}
