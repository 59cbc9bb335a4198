using System;

namespace MinigameEngine.Infrastructure.Messaging
{
	/// <summary>
	/// Raised when a round has finished handling a message and waits for the next one.
	/// </summary>
	public class RoundReadyEventArgs : EventArgs
	{
		public RoundReadyEventArgs(int roundIndex, IRoundMessage roundContext)
		{
			RoundIndex = roundIndex;
			RoundContext = roundContext;
		}

		public int RoundIndex { get; private set; }

		public IRoundMessage RoundContext { get; private set; }
	}
}
