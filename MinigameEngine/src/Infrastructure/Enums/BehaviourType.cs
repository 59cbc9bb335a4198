namespace MinigameEngine.Infrastructure.Enums
{
	/// <summary>
	/// How many picks a round's buttons take, as config.xml names it.
	/// </summary>
	public enum BehaviourType
	{
		Single,
		Multiple
	}
}
