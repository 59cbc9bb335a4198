namespace MinigameEngine.Infrastructure.Messaging
{
	/// <summary>
	/// Common base of everything a mini-game is handed: round messages and next-round messages.
	/// </summary>
	public interface IMessageCore
	{
	}
}
