using MinigameEngine.Infrastructure.Messaging;

namespace MinigameEngine.Core.Messaging
{
	/// <summary>
	/// Moves a mini-game to the round at RoundIndex, which starts with RoundMessage.
	/// </summary>
	public class NextRoundMessage : INextRoundMessage
	{
		public NextRoundMessage(int roundIndex, IRoundMessage roundMessage)
		{
			RoundIndex = roundIndex;
			RoundMessage = roundMessage;
			PlayStartAnimation = true;
			PlayFinishAnimation = true;
		}

		public int RoundIndex { get; private set; }

		public IRoundMessage RoundMessage { get; private set; }

		public bool IsRestore { get; set; }

		public bool PlayStartAnimation { get; set; }

		public bool PlayFinishAnimation { get; set; }
	}
}
