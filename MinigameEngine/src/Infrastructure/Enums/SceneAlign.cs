namespace MinigameEngine.Infrastructure.Enums
{
	/// <summary>
	/// How a round's scene is placed on the screen when it loads.
	/// </summary>
	public enum SceneAlign
	{
		Center,
		AfterCenterPosition,
		AutoAlign
	}
}
