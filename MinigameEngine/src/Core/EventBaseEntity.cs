using System;

namespace MinigameEngine.Core
{
	/// <summary>
	/// Base of the engine's parts that raise events: a handler with no subscriber is skipped.
	/// </summary>
	public abstract class EventBaseEntity
	{
		protected void RaiseEvent(EventHandler handler, EventArgs args)
		{
			if (handler != null)
			{
				handler(this, args);
			}
		}

		protected void RaiseEvent<T>(EventHandler<T> handler, T args)
		{
			if (handler != null)
			{
				handler(this, args);
			}
		}
	}
}
