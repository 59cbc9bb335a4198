/*
 * One configured item state: its key, sound and value, plus the states listed before and after it.
 */
using System.Collections.Generic;

namespace Plugin.Common.Minigame.SmartMiniGameV2
{
	public class RoundItemState
	{
		public string StateKey { get; set; }
		public string Sound { get; set; }
		public long StateValue { get; set; }

		public List<RoundItemState> BeforeStates;
		public List<RoundItemState> AfterStates;
	}
}
