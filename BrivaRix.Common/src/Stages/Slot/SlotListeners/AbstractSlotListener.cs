/*
 * Base slot listener: subclasses handle slot unload and put their cleanup in Dispose(bool), which
 * Dispose calls.
 */
using System;

namespace BrivaRix.Common.Stages.Slot.SlotListeners
{
	public abstract class AbstractSlotListener : IDisposable
	{
		public abstract void SlotWillBeUnload();

		public void Dispose()
		{
			Dispose(true);
		}

		protected virtual void Dispose(bool disposing){}
	}
}
