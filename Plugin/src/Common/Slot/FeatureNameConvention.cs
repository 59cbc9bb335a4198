/*
 * Maps icon and animation numbers to scene names: icon 3 gives "icon_3", animation 2 gives the
 * start state "reel2", and the stop state is always "empty".
 */
using Evtero;
using ReelsEngine;

namespace Plugin.Common.Slot
{
	internal class FeatureNameConvention : IReelAnimationNameConvention
	{
		public FastString GetIconName(int iconIndex)
		{
			return FastString.Make("icon_" + iconIndex);
		}

		public FastString GetStartStateName(int animationNum)
		{
			return FastString.Make(string.Format("reel{0}", animationNum));
		}

		public FastString GetStopStateName()
		{
			return FastString.Make("empty");
		}
	}
}
