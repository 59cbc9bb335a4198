namespace MinigameEngine.Infrastructure.Enums
{
	/// <summary>
	/// The kind of a round component in config.xml: buttons, or touchable scene objects.
	/// </summary>
	public enum ComponentType
	{
		Button,
		Touch
	}
}
