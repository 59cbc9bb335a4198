namespace MinigameEngine.Infrastructure.Executor.OnceExecute
{
	/// <summary>
	/// A property a component step sets: the value expression and an optional format for it.
	/// </summary>
	public class ComponentProperty
	{
		public string Value { get; set; }

		public string DataFormat { get; set; }
	}
}
