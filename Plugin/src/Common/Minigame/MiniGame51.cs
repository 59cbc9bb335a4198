using Plugin.MiniGame;

namespace Plugin.Common.Minigame
{
	/// <summary>
	/// Pick-style bonus 51; everything except the asset folder comes from the base class.
	/// </summary>
	public class MiniGame51 : MiniGameWithPicks
	{
		public MiniGame51(Slots.Common.Plugin.GameService gameService, StartParams startParams)
			: base(1, 51, gameService, startParams)
		{
		}

		protected override string GetRoundPath()
		{
			return "bonus/round1/";
		}
	}
}
