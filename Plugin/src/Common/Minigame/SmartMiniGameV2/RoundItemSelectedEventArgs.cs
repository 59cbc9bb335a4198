/*
 * Event data carrying the index of the item picked in a round.
 */
using System;

namespace Plugin.Common.Minigame.SmartMiniGameV2
{
	public class RoundItemSelectedEventArgs : EventArgs
	{
		public int SelectedIndex
		{
			get;
			private set;
		}

		public RoundItemSelectedEventArgs(int selectedIndex)
		{
			SelectedIndex = selectedIndex;
		}
	}
}
