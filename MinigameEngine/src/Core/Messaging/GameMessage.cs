using MinigameEngine.Infrastructure.Messaging;

namespace MinigameEngine.Core.Messaging
{
	/// <summary>
	/// What a round reports to its game: the message it finished, a user selection, sharing.
	/// </summary>
	public class GameMessage : IGameMessage
	{
		public IRoundMessage RoundMessage { get; set; }

		public SelectionEventArgs SelectionArgs { get; set; }

		public bool IsShare { get; set; }
	}
}
