/*
 * Turns a caller-owned Action into an awaitable Task. SubscribeRef appends a handler that
 * completes a task with a preset result, and UnsubscribeRef removes the handler stored by the
 * latest SubscribeRef.
 */
using System;
using System.Threading.Tasks;

namespace BrivaRix.Common.Stages
{	
	public class AsyncEvent
	{
		private Action _complete;

		public Task<T> SubscribeRef<T>(ref Action action, T result = default(T))
		{
			var completion = new TaskCompletionSource<T>();

			_complete = null;
			_complete = delegate {
				completion.SetResult(result);
			};

			try {
				action = (Action)Delegate.Combine(action, _complete);
				return completion.Task;

			} catch (Exception) {
				return null;
			}
		}

		public void UnsubscribeRef(ref Action action)
		{
			action = (Action)Delegate.Remove(action, _complete);
		}

		public static async Task Completed()
		{
			// Yields a task that is already completed, so awaiting it continues at once.
			var comletion = new TaskCompletionSource<bool>();
			comletion.SetResult(true);
			await comletion.Task;
		}
	}
}
