namespace MinigameEngine.Infrastructure.Messaging
{
	/// <summary>
	/// The results that stop a round: plainly, or in its win state.
	/// </summary>
	public static class StopMessageResult
	{
		public const MessageResult Stop = MessageResult.Stop;

		public const MessageResult StopInWinState = MessageResult.StopInWinState;
	}
}
