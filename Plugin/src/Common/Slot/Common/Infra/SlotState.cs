using System;
using ReelsEngine;

namespace Plugin.Common.Slot.Common.Infra
{
	/// <summary>
	/// Flags enum, so a state may combine bits. Unknown is zero and is never one of the set bits.
	/// </summary>
	[Flags]
	public enum SlotState
	{
		Unknown = 0,

		Regular = 1 << 0,
        RegularFreespins = 1 << 1,
        GiftFreespins = 1 << 2,
        /// <summary>
        /// A double-or-nothing round after a win; the free-spin bits are not set during it.
        /// </summary>
        Gamble = 1 << 3,
	}
}
