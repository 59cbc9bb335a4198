using ReelsEngine;

namespace Plugin.Common.Slot.Slot.Slot96
{
	/// <summary>
	/// Возвращает параметры игры:
	/// Описывает логику взаимодействия с логическими барабанами
	/// и иконками.
	/// </summary>
	internal class SweetDoublesSlotParams : NWaysGraphicsSlotParams
	{
		public override IIconEnumerator CreateIconEnumerator()
		{
			// Reel count is the columns and line count is the rows.
			return new SweetDoublesIconEnumerator(SlotColumns, SlotRows);
		}
	}
}
