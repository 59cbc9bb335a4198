using Plugin.MiniGame;

namespace Plugin.Common.Minigame
{
	/// <summary>
	/// Pick-style bonus 54; everything except the asset folder comes from the base class.
	/// </summary>
	public class MiniGame54 : MiniGameWithPicks
	{
		public MiniGame54(Slots.Common.Plugin.GameService gameService, StartParams startParams)
			: base(1, 54, gameService, startParams)
		{
		}

		protected override string GetRoundPath()
		{
			return "bonus/round1/";
		}
	}
}
