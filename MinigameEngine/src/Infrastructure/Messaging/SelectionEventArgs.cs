using System;
using System.Collections.Generic;
using System.Linq;

namespace MinigameEngine.Infrastructure.Messaging
{
	/// <summary>
	/// A user pick: the item index, the value sent to the server for it, and the indexes a restore
	/// brings back.
	/// </summary>
	public class SelectionEventArgs : EventArgs
	{
		public SelectionEventArgs(int index, int valueToServer = -1)
		{
			Index = index;
			ValueToServer = valueToServer;
			RestoredIndex = new List<int>();
		}

		/// <summary>
		/// A restore of several picks at once: the last one is the current index.
		/// </summary>
		public SelectionEventArgs(IEnumerable<int> restoredIndexes, int valueToServer = -1)
			: this(restoredIndexes.Any() ? restoredIndexes.Last() : -1, valueToServer)
		{
			RestoredIndex.AddRange(restoredIndexes);
		}

		public int Index { get; private set; }

		public string Id { get; protected set; }

		public int ValueToServer { get; private set; }

		public List<int> RestoredIndex { get; private set; }

		public bool RestoreDefaults { get; set; }
	}
}
