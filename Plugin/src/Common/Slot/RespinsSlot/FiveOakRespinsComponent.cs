/*
 * Reports no five-of-a-kind while the spin result still has respins pending, and otherwise uses
 * the base check.
 */
namespace Plugin.Common.Slot.RespinsSlot
{
	internal class FiveOakRespinsComponent : FiveOAKRegularSpinComponent
	{
		protected override bool IsFiveOfKinde(Slots.Common.Plugin.Model.SpinResult spinResult)
		{
			return spinResult.reSpinCount <= 0 && base.IsFiveOfKinde(spinResult);
		}
	}
}
