/*
 * Key-and-coin pick bonus on six slots. It starts _totalWin at 1, shows raw values, reports picks
 * left as the key state and recomputes the finish total.
 */
using System;
using ValvoRix.Infrastructure.Helpers;
using MinigameEngine.Infrastructure.Messaging;
using Plugin.MiniGame;
using Slots.Common.Plugin;
using Slots.Common.Plugin.Model;

namespace Plugin.Common.Minigame
{
	class MiniGame863 : MiniGame861
	{
		public MiniGame863(GameService gameService, StartParams startParams) : base(gameService, startParams)
		{
			// Only positive values are ever added, so _totalWin stays at 1 or more and winType is
			// never "win_keys".
			_totalWin = 1;
		}

		protected override int GetItemsCount()
		{
			return 6;
		}

		protected override string GetConfigFileName()
		{
			return "progressive/config3.xml";
		}

		protected override int GetKeysCount()
		{
			return _picksLeft;
		}

		protected override object GetFormattedValue(double value)
		{
			return value;
		}

		protected override IRoundMessage GetFinishMessage(BonusLevelResponse response, string formula = null)
		{
			var msg = base.GetFinishMessage(response, formula);
			// E.g. amount 12.6 with multiplayer 2 gives "13 X 2 = 26"; Math.Round sends halves to
			// the even neighbour.
			var win = Math.Round(response.amount);
			var totalWin = win * response.multiplayer;
			
			var calcFormula = string.Format("{0} X {1} = {2}", StringFormater.StringSeparatedByCommaFromNumber(win), 
				StringFormater.StringSeparatedByCommaFromNumber(response.multiplayer), StringFormater.StringSeparatedByCommaFromNumber(totalWin));

			msg.SetValue("totalWin", totalWin);
			msg.SetValue("formula", calcFormula);

			return msg;
		}
	}
}
