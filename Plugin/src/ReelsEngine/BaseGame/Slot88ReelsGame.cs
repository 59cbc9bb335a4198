/*
 * Reels game whose free-spin start runs the base handling only when no free spins were counted
 * before; otherwise it just releases the awaiter instead.
 */
using ReelsEngine;
using ReelsEngine.BaseGame;
using ReelsEngine.BaseGame.Config;

namespace ReelsEngine.BaseGame
{
	internal class Slot88ReelsGame : BaseReelsGame
	{
		public Slot88ReelsGame(IGameConfig gameConfig, int maxReSpinsQuantity = 0)
			: base(gameConfig, maxReSpinsQuantity)
		{
		}

		protected override void SendStartFreeSpins(
			Awaiter awaiter, int previousCountFreeSpins, int freeSpinsQuantity)
		{
            if (previousCountFreeSpins != 0)
            {
                awaiter.Release();
            }
            else
            {
                base.SendStartFreeSpins(awaiter, previousCountFreeSpins, freeSpinsQuantity);
            }
		}
	}
}
