/*
 * Decides from the viewed reel values, given as a list of int lists, whether an engine is active.
 */
using System.Collections.Generic;

namespace Plugin.Common.Slot.MultiEngine
{
	internal interface IActivityEngineDetector
	{
		bool IsActive(List<List<int>> viewReels);
	}
}
