using Plugin.MiniGame;

namespace Plugin.Common.Minigame
{
	/// <summary>
	/// Pick-style bonus 53; everything except the asset folder comes from the base class.
	/// </summary>
	public class MiniGame53 : MiniGameWithPicks
	{
		public MiniGame53(Slots.Common.Plugin.GameService gameService, StartParams startParams)
			: base(1, 53, gameService, startParams)
		{
		}

		protected override string GetRoundPath()
		{
			return "bonus/round1/";
		}
	}
}
