/*
 * Reports an engine as active for any reel view, unconditionally.
 */
using System.Collections.Generic;

namespace Plugin.Common.Slot.MultiEngine
{
	internal class AlwaysActiveEngineDetector : IActivityEngineDetector
	{
		public bool IsActive(List<List<int>> viewReels)
		{
			return true;
		}
	}
}
