/*
 * Configures minigame 32 as a pick game with a lobby: it sets the flag that makes the lobby use
 * CreateLobby, loads from the game32 package and reads room scenes from bonus/round/.
 */
namespace Plugin.MiniGame
{
	using Evtero.Content;

	using Plugin.Common.Minigame.SmartMiniGameV2;
	using Plugin.Loading;

	using Slots.Common;
	using Slots.Common.Plugin;

	public class MiniGame32 : MiniGameWithPicks
	{
		public MiniGame32(GameService gameService, StartParams startParams)
			: base(1, 32, gameService, startParams)
		{
			m_isNeedInitExecuter = true;
		}

		public override void CreateLoadingScreen(SlotsGame game, IContentManager commonContentManager)
		{
			this.m_loadingScreen = new LoadingScreen(game, commonContentManager, "game32", true);
		}

		protected override string GetRoundPath()
		{
			return "bonus/round/";
		}

        /// <summary>
        /// Returns the same path for a win and a loss.
        /// </summary>
        protected override string PathForFinishSoundManager(bool isWin)
        {
            return "bonus/rounds/win";
        }
	}
}
