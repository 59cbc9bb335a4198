/*
 * Blocks a spin and raises out-of-coins when the current coins are below MinFeature times
 * LinesCount. Otherwise it uses the base balance check.
 */
using Plugin.Common.Slot.Footer;
using Plugin.Common.Slot.Slot.Slot57;

namespace Plugin.Common.Slot.Slot.Slot105
{
	class TexasOilGameLogicComonentListener : AutoSpinGameLogicComponentListener
	{
		public TexasOilGameLogicComonentListener(FooterComponent footerComponent)
			: base(footerComponent)
		{
		}

		protected override bool IsBalanceEnough(bool isMaxBet = false)
		{
			var totalWin = _gameFeatureManager.MinFeature * _gameFeatureManager.LinesCount;
			if(_gameSession.CurrentCoins < totalWin)
			{
				RaiseOutOfCoins();
				return false;
			}
			return base.IsBalanceEnough(isMaxBet);
		}
	}
}
