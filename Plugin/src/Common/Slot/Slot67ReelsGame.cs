using ReelsEngine.BaseGame;
using ReelsEngine.BaseGame.Config;

namespace Plugin.Common.Slot
{
    internal class Slot67ReelsGame : BaseReelsGame
    {
        public Slot67ReelsGame(IGameConfig gameConfig, int maxReSpinsQuantity = 0) : base(gameConfig, maxReSpinsQuantity)
        {            
        }

	    protected override void UpdateBalance(long winAmount, double freeSpinsAmount)
	    {
		    var resultAmount = winAmount;

			// The win is divided back by the free-spin multiplier before crediting: 300 with
			// multiplier 3 credits 100. The integer division truncates any fraction.
			if (currentResponse.FreeSpinsMultiplier > 0)
			{
				resultAmount = winAmount / currentResponse.FreeSpinsMultiplier;
			}
            
			base.UpdateBalance(resultAmount, freeSpinsAmount);
	    }

        public int GetAutoSpinsCount()
        {
            return (int) _autoSpinsCount;
        }
    }
}
