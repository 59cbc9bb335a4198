namespace MinigameEngine.Infrastructure.Messaging
{
	/// <summary>
	/// Tells a mini-game which round to load next and the message that round starts with.
	/// </summary>
	public interface INextRoundMessage : IMessageCore
	{
		int RoundIndex { get; }
		IRoundMessage RoundMessage { get; }
		bool IsRestore { get; set; }
		bool PlayStartAnimation { get; set; }
		bool PlayFinishAnimation { get; set; }
	}
}
