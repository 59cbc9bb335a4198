using Plugin.MiniGame;

namespace Plugin.Common.Minigame
{
	/// <summary>
	/// Pick-style bonus 48; everything except the asset folder comes from the base class.
	/// </summary>
	public class MiniGame48 : MiniGameWithPicks
	{
		public MiniGame48(Slots.Common.Plugin.GameService gameService, StartParams startParams)
			: base(1, 48, gameService, startParams)
		{
		}

		protected override string GetRoundPath()
		{
			return "bonus/round1/";
		}
	}
}
