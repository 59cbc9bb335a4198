/*
 * Reels game that, after each request step, empties the win lines of a response in a free-spin
 * mode whose free-spins list is present but empty.
 */
using System.Collections.Generic;
using Evtero;
using ReelsEngine.BaseGame;
using ReelsEngine.BaseGame.Config;
using ReelsEngine.BaseGame.ReelNetAPI;

namespace Plugin.Common.Slot
{
	internal class Slot65ReelsGame : BaseReelsGame
	{
		public Slot65ReelsGame(IGameConfig gameConfig, int maxReSpinsQuantity = 0) : base(gameConfig, maxReSpinsQuantity)
        {
        }

		protected override void CreateGameLogic()
		{
			base.CreateGameLogic();
			// The handler is attached after the base logic is built, since MakeRequest must exist
			// by then.
			GameLogic.MakeRequest.Exited += () =>
			{
				if (currentResponse != null && currentResponse.FreeSpins != null
					&& currentResponse.freeSpinModeId >= 0 && currentResponse.FreeSpins.Count == 0)
				{
					currentResponse.WinLines = new List<Line>();
				}
			};
		}
	}
}
