/*
 * Mutable settings shared by this slot's components: the fixed character ids, the currently
 * selected character, placeholder symbol ids, per-reel respin values and the two wild reels mode.
 */
using System.Collections.Generic;

namespace Plugin.Common.Slot.Slot.Slot106
{
	internal class RobinHoodReelParams
	{
		public readonly int Robin = 3;
		public readonly int Marian = 4;
		public readonly int Sheriff = 5;
		public readonly int Tuck = 6;

		public List<int> Characters;

		public int Character = 3;
		public int CharacterOnReels = 14;
		public int RhombusEmptyIcons = 16;

		public List<int> RespinnedReels;
		public int WildId;
		public int BonusId;
		public int With2WildModeId = 4;
		public bool With2WildReels;
	}
}
