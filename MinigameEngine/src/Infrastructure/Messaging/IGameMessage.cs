namespace MinigameEngine.Infrastructure.Messaging
{
	/// <summary>
	/// What a round reports back to its game: the message it finished, a user selection, sharing.
	/// </summary>
	public interface IGameMessage
	{
		IRoundMessage RoundMessage { get; }
		SelectionEventArgs SelectionArgs { get; }
		bool IsShare { get; }
	}
}
