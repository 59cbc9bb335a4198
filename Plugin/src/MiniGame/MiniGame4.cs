namespace Plugin.MiniGame
{
	/// <summary>
	/// Pick-style bonus 4; everything except the asset folder comes from the base class.
	/// </summary>
	public class MiniGame4 : MiniGameWithPicks
	{
		public MiniGame4(Slots.Common.Plugin.GameService gameService, StartParams startParams)
			: base(1, 4, gameService, startParams)
		{
		}

		protected override string GetRoundPath()
		{
			return "bonus/round1/";
		}
	}
}
