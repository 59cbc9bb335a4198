/*
 * Reports no five-of-a-kind while re-spins remain, and otherwise defers to the base check.
 */
using Slots.Common.Plugin.Model;

namespace Plugin.Common.Slot.Slot.Slot74
{
	internal class Slot74FiveOAKRegularSpinComponent : FiveOAKRegularSpinComponent
	{
		protected override bool IsFiveOfKinde(SpinResult spinResult)
		{
			if (spinResult.reSpinCount > 0)
			{
				return false;
			}

			return base.IsFiveOfKinde(spinResult);
		}
	}
}
