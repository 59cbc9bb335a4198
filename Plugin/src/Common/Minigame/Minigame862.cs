/*
 * Plays the same pick bonus as MiniGame861 on an eight-slot board, using its own config file.
 */
using Slots.Common.Plugin;
using Plugin.MiniGame;

namespace Plugin.Common.Minigame
{
	class MiniGame862: MiniGame861
	{
		public MiniGame862(GameService gameService, StartParams startParams) : base(gameService, startParams)
		{
		}

		protected override int GetItemsCount()
		{
			return 8;
		}

		protected override string GetConfigFileName()
		{
			return  "progressive/config2.xml";
		}
	}
}
