namespace MinigameEngine.Infrastructure.Messaging
{
	/// <summary>
	/// The results of a user's pick: whether picks are open, what the pick won, and whether the
	/// game goes on or finishes.
	/// </summary>
	public static class UserChoice
	{
		public const MessageResult Available = MessageResult.Available;

		public const MessageResult NotAvailable = MessageResult.NotAvailable;

		public const MessageResult BonusNonTerminalWin = MessageResult.BonusNonTerminalWin;

		public const MessageResult BonusTerminalWin = MessageResult.BonusTerminalWin;

		public const MessageResult Continue = MessageResult.Continue;

		public const MessageResult Finish = MessageResult.Finish;
	}
}
