/*
 * Two state kinds, video slot and minigame, with VideoSlot as the default.
 */
namespace ValvoRix.Infrastructure.State
{
	public enum StateType
	{
		VideoSlot,
		MiniGame
	}
}
