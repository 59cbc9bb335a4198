/*
 * Enumerates the four states an audio player can report: stopped, playing, paused or disposed.
 */
namespace Evtero.AudioPlayers
{
	public enum PlayerState
	{
		Stopped,
		Playing,
		Paused,
		Disposed
	}
}
