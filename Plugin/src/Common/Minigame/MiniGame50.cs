using Plugin.MiniGame;

namespace Plugin.Common.Minigame
{
	/// <summary>
	/// Pick-style bonus 50; everything except the asset folder comes from the base class.
	/// </summary>
	public class MiniGame50 : MiniGameWithPicks
	{
		public MiniGame50(Slots.Common.Plugin.GameService gameService, StartParams startParams)
			: base(1, 50, gameService, startParams)
		{
		}

		protected override string GetRoundPath()
		{
			return "bonus/round1/";
		}
	}
}
