namespace MinigameEngine.Infrastructure.Enums
{
	/// <summary>
	/// Where a round hands over when it ends, as config.xml names it.
	/// </summary>
	public enum RoundReturn
	{
		Next,
		Previous
	}
}
