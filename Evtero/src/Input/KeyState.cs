namespace Evtero.Input
{
	/// <summary>
	/// Internal enumeration: the current state of the key.
	/// </summary>
	public enum KeyState
	{
		Unknown,
		Down,
		Up
	}
}
