/*
 * Defines pick mini-game 22 as round 1 of the picks base, with round assets under bonus/round1/.
 */
namespace Plugin.MiniGame
{
	public class MiniGame22 : MiniGameWithPicks
	{
		public MiniGame22(Slots.Common.Plugin.GameService gameService, StartParams startParams)
			: base(1, 22, gameService, startParams)
		{
        }

		protected override string GetRoundPath()
		{
			return "bonus/round1/";
		}
	}
}
