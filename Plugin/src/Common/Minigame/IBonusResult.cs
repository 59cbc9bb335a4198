/*
 * Read-only bonus outcome: shared total win, sub game id, initial bet, initial lines and free
 * spins count.
 */
namespace Plugin.Common.Minigame
{
	public interface IBonusResult
	{
		long ShareTotalWin { get; }
		int SubGameId { get; }
		double BonusInitialBet { get; }
		int InitialLines { get; }
		int FreeSpinsCount { get; }
	}
}
