namespace Evtero.Input
{
	/// <summary>
	/// Internal enumeration: the current state of the touch.
	/// </summary>
	public enum TouchState
	{
		Unknown,
		Begin,
		Move,
		End
	}
}
