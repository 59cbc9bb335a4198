namespace Evtero.Input
{
	/// <summary>
	/// Swipe direction.
	/// </summary>
	public enum SwipeDirection
	{
		Left,
		Right,
		Up,
		Down,
		Unknown
	}
}
