/*
 * Bit flags naming buffers to clear; All (0x07) is Color | Depth | Stencil combined.
 */
using System;

namespace Evtero.Graphics
{
	[Flags]
	public enum ClearPlane
	{
		Color   = 0x01,
		Depth   = 0x02,
		Stencil = 0x04,
		All     = 0x07
	}
}
