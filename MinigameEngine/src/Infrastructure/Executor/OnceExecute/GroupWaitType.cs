namespace MinigameEngine.Infrastructure.Executor.OnceExecute
{
	/// <summary>
	/// Whether a group of executors is done when all of them are, or when the first one is.
	/// </summary>
	public enum GroupWaitType
	{
		All,
		Any
	}
}
