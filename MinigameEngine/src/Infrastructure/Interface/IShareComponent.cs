namespace MinigameEngine.Infrastructure.Interface
{
	/// <summary>
	/// A round component that holds the user's choice to share the win.
	/// </summary>
	public interface IShareComponent : IRoundComponent
	{
		bool IsShare { get; }
	}
}
