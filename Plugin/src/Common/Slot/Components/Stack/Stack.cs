/*
 * Mutable value type describing an icon stack: icon id, multiplier, size and first icon position.
 */
using Evtero;

namespace Plugin.Common.Slot.Components.Stack
{
	public struct Stack
	{
		public int IconId;
		public int Multiplier;

		public Size Size;
		public Size FirstIconPos;
	}
}
