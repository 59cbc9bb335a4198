using System.Collections.Generic;

namespace MinigameEngine.Core.Helpers
{
	/// <summary>
	/// Lets one item at a time go out (a pick waiting for the server's reply); the items that
	/// come meanwhile wait in order until the reply calls Proceed(). While IsStop is set, nothing
	/// goes out.
	/// </summary>
	public class QueueManager<T> where T : class
	{
		private readonly Queue<T> _queue = new Queue<T>();
		private bool _isBusy;

		public bool IsStop { get; set; }

		/// <summary>
		/// Returns the item when it may go out now, or null when it waits.
		/// </summary>
		public T Proceed(T item)
		{
			if (_isBusy || IsStop)
			{
				_queue.Enqueue(item);
				return null;
			}

			_isBusy = true;
			return item;
		}

		/// <summary>
		/// The item in flight is done: returns the next waiting item, or null when there is none.
		/// </summary>
		public T Proceed()
		{
			_isBusy = false;
			if (IsStop || _queue.Count == 0)
			{
				return null;
			}

			_isBusy = true;
			return _queue.Dequeue();
		}

		public void Clear()
		{
			_queue.Clear();
			_isBusy = false;
		}
	}
}
