/*
 * Supplies reel symbols for this slot on top of SymbolEnumerator. Initial reels are converted with
 * ToReelLine and each reel's order is reversed. At draw time, two wild reels mode forces the wild
 * on reels above index 3. The filler placeholder is replaced through the correction function, and
 * the character placeholder by the current character. Win tapes for respinned reels get their
 * bonus placement adjusted before reaching the base class.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ReelsEngine;

namespace Plugin.Common.Slot.Slot.Slot106
{
	internal class RobinHoodIconEnumerator : SymbolEnumerator
	{
		private readonly int _lineCount;
		private readonly RobinHoodReelParams _parameters;

		private readonly int[] _firstLineOffset;

		public RobinHoodIconEnumerator(int reelCount, int lineCount, List<Symbol> symbols, Func<int, int> correctFunction,
			RobinHoodReelParams parameters, int[][] symbolReels = null)
			: base(reelCount, lineCount, symbols, correctFunction, symbolReels)
		{
			_lineCount = lineCount;
			_parameters = parameters;
			_firstLineOffset = new int[_parameters.RespinnedReels.Count];
			for (int i = 0; i < _firstLineOffset.Length; i++)
			{
				// The position where each respinned reel's part of the tape starts: lineCount
				// minus that reel's RespinnedReels value. For example, lineCount 6 and value 3
				// give 3.
				_firstLineOffset[i] = lineCount - _parameters.RespinnedReels[i];
			}
		}

		public override void SetInitialReels(List<List<int>> initialReels)
		{
			initialReels = ToReelLine(initialReels);
			foreach (var reels in initialReels)
			{
				reels.Reverse();
			}
			base.SetInitialReels(initialReels);
		}

		public override int GetNext(int reelIndex, uint enumerationIndex)
		{
			if (_parameters.With2WildReels && reelIndex > 3)
			{
				return _parameters.WildId;
			}
			var res = base.GetNext(reelIndex, enumerationIndex);
			if (res == _parameters.RhombusEmptyIcons)
			{
				return _correctFunction.Invoke(reelIndex);
			}
			if (res == _parameters.CharacterOnReels)
			{
				return _parameters.Character;
			}
			return res;
		}

		public override void SetWinTapes(int reel, IEnumerable<int> tapes)
		{
			base.SetWinTapes(reel, CorrectWinTypes(reel, tapes.ToList()));
		}

		private IEnumerable<int> CorrectWinTypes(int reel, List<int> tapes)
		{
			if (reel < _firstLineOffset.Length)
			{
				var ind = tapes.IndexOf(_parameters.BonusId);
				// When the first bonus sits exactly at the reel's offset and the next cell is not
				// a bonus, the cell before it is also set to bonus. For example, with offset 3 and
				// a bonus at 3 but not at 4, tapes[2] becomes bonus. The bounds on ind keep ind -
				// 1 and ind + 1 inside the tape.
				if (ind == _firstLineOffset[reel] && ind > 0 && ind < _lineCount - 1 && tapes[ind + 1] != _parameters.BonusId)
				{
					tapes[ind - 1] = _parameters.BonusId;
				}
			}
			return tapes;
		}
	}
}
