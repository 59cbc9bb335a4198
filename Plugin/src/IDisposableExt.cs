/*
 * Lets observers query disposal state and subscribe to a Disposing notification.
 */
using System;

namespace Plugin
{
	public interface IDisposableExt
	{
		event Action Disposing;

		bool IsDisposed { get; }
	}
}
