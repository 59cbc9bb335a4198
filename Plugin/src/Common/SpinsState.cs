/*
 * Spin mode states, with None as zero and the default value.
 */
using ReelsEngine;

namespace Plugin.Common
{
	public enum SpinsState
	{
		None,
		Ordinary,
		FreeSpins,
		ReSpins,
		Gifts,
		StartFreeSpins,
		StartGifts
	}
}
