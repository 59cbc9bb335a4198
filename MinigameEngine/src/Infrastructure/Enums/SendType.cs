namespace MinigameEngine.Infrastructure.Enums
{
	/// <summary>
	/// What a buttons component sends for a pick: the item's index or its value.
	/// </summary>
	public enum SendType
	{
		Index,
		Value
	}
}
