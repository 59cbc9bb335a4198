namespace MinigameEngine.Infrastructure.Enums
{
	/// <summary>
	/// How a round is shown; a Background round forwards picks to its game instead of finishing.
	/// </summary>
	public enum RoundType
	{
		Background,
		Oriental,
		Pick,
		Popup
	}
}
