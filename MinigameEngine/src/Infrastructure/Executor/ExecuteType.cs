namespace MinigameEngine.Infrastructure.Executor
{
	/// <summary>
	/// The kind of a script step entry, as the "type" attribute of a data element names it.
	/// </summary>
	public enum ExecuteType
	{
		EmptyAction,
		ComponentAction,
		IncrementAction,
		CounterAction,
		MoveElementAction,
		DynamicAction,
		Sound,
		AddComponentAction,
		RemoveComponentAction,
		RotateElementAction,
		ComponentTransition
	}
}
