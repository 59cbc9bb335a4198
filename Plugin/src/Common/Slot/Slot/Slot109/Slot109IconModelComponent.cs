/*
 * Supplies the slot's icon model by building a Slot109IconModel from the component's icons and
 * scene, plus the super symbols and animation names from the slot parameters.
 */
using Evtero;
using Evtero.Scene;
using ReelsEngine;

namespace Plugin.Common.Slot.Slot.Slot109
{
	internal class Slot109IconModelComponent : SymbolIconModelComponent
	{
		protected override IIconModel IconModel(IIconNameConvention nameConvention)
		{
			return new Slot109IconModel(_icons, _scene, nameConvention, _slotParams.SuperSymbols, _slotParams.ResourceConvention.AnimationName);
		}
	}
}
