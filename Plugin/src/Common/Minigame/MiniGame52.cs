using Plugin.MiniGame;

namespace Plugin.Common.Minigame
{
	/// <summary>
	/// Pick-style bonus 52; everything except the asset folder comes from the base class.
	/// </summary>
	public class MiniGame52 : MiniGameWithPicks
	{
		public MiniGame52(Slots.Common.Plugin.GameService gameService, StartParams startParams)
			: base(1, 52, gameService, startParams)
		{
		}

		protected override string GetRoundPath()
		{
			return "bonus/round1/";
		}
	}
}
