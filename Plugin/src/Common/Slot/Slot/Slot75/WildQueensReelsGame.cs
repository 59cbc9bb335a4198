/*
 * Reels game that replaces the base re-spin state wiring.
 */
using ReelsEngine.BaseGame;
using ReelsEngine.BaseGame.Config;
using Evtero.States;

namespace Plugin.Common.Slot.Slot.Slot75
{
	internal class WildQueensReelsGame : BaseReelsGame
	{
		public WildQueensReelsGame(IGameConfig gameConfig, int maxReSpinsQuantity = 0)
			: base(gameConfig, maxReSpinsQuantity)
		{

		}

		protected override void CreateReSpinLogic()
		{
			GameLogic.StartReSpin.Entered += async () =>
			{
				OnStartReSpinsEntered();
			};

			GameLogic.ReSpin.Entered += OnReSpinEntered;

			GameLogic.LastReSpin.Entered += () =>
			{
				GameLogic.GoTo(ReelsStates.MakeRequest);
			};

			// Checked in order: free spins still left go to FreeSpin. Free spins that have just
			// run out (previous above zero, current zero) or an active or final autospin go to
			// RegularSpin. Anything else goes to Idle.
			GameLogic.EndReSpin.Entered += () =>
			{
				if (currentResponse.CurrentFreeSpins > 0)
				{
					GameLogic.GoTo(ReelsStates.FreeSpin);
				}
				else if ((previousResponse != null && previousResponse.CurrentFreeSpins > 0 && currentResponse.CurrentFreeSpins == 0) 
				         || (_autoSpinsCount > 0 || _lastAutoSpin))
				{
					GameLogic.GoTo(ReelsStates.RegularSpin);
				}
				else
				{
					GameLogic.GoTo(ReelsStates.Idle);
				}
			};
		}
	}
}
