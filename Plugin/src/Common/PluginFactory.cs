/*
 * Maps numeric game sub-type ids to factories that build slot and bonus-game plugins, and to
 * display titles. The constructor fills three lookup tables once: slot factories, bonus-game
 * factories keyed by sub-type id, and progressive bonus-game factories keyed by a combined id.
 * Callers first ask IsSlotSupported, ContainsSlotGame or IsBonusGameSupported, then call
 * CreateSlot or CreateBonusGame, which index the tables directly. Each factory call builds a new
 * plugin from the services this instance holds.
 */
using System;
using System.Collections.Generic;
using BrivaRix.Common;
using Plugin.MiniGame;
using Slots.Common;
using Slots.Common.DeviceInfo;
using Slots.Common.Lobby.Model.Games;
using Slots.Common.Plugin;

namespace Plugin.Common
{
    /// <summary>
    /// Implements IPluginFactory. GetSlotName, IsSlotSupported and ContainsSlotGame are virtual so
    /// a subclass can change titles or support rules, and GetBonusGameName follows any override of
    /// GetSlotName.
    /// </summary>
    public class PluginFactory : IPluginFactory
    {
		/// <summary>
		/// Shared services handed to the plugins built here; the factory lambdas read these fields
		/// when a plugin is created, not when the tables are filled.
		/// </summary>
		private readonly GameService _gameService;
		private readonly UserSettings _userSettings;
		private readonly GameSession _gameSession;
        private readonly IUserAvatarLoader _userAvatarLoader;
        protected readonly IEventAggregator _eventAggregator;

		/// <summary>
		/// Slot factories take no arguments because each slot plugin needs only the shared
		/// services; keyed by gameSubTypeId.
		/// </summary>
		private Dictionary<int, Func<IPlugin>> _slots;
		/// <summary>
		/// Bonus-game factories keyed by gameSubTypeId, used when StartParams.ProgressiveBonusId is
		/// zero or negative.
		/// </summary>
		private Dictionary<int, Func<StartParams, IPlugin>> _miniGames;
        /// <summary>
        /// Keyed by gameSubTypeId * PROGRESSIVE_ID_MULTIPLIER + ProgressiveBonusId, so these keys
        /// are combined values and not plain sub-type ids.
        /// </summary>
        private Dictionary<int, Func<StartParams, IPlugin>> _progressiveMiniGames;

        /// <summary>
        /// Shifts the sub-type id one decimal place so the progressive bonus id lands in the last
        /// digit: sub-type 86 with bonus id 1 gives key 861.
        /// </summary>
        private const int PROGRESSIVE_ID_MULTIPLIER = 10;

        public PluginFactory(GameService gameService, UserSettings userSettings, GameSession gameSession, IUserAvatarLoader userAvatarLoader, IEventAggregator eventAggregator)
		{
			_gameService = gameService;
			_userSettings = userSettings;
			_gameSession = gameSession;
		    _userAvatarLoader = userAvatarLoader;
            _eventAggregator = eventAggregator;

			// The tables are built here so they exist before any public method runs; each
			// collection initializer calls Add, so a repeated key throws ArgumentException and
			// construction fails.
			RegisterSlots ();
			RegisterMiniGames ();
            RegisterProgressiveMiniGames();
		}

		/// <summary>
		/// Some ids map to the shared VideoSlotPlugin with the same id passed as subGameId, others
		/// to a dedicated class. Ids with no entry, such as 4, 37 or 38, count as unsupported and
		/// make CreateSlot throw.
		/// </summary>
		private void RegisterSlots()
		{
			// Entry order does not affect lookup, so an id can sit anywhere in the list as long as
			// it appears only once.
			_slots = new Dictionary<int, Func<IPlugin>>
			{
				{1, () => new Plugin.VideoSlot.VideoSlotPlugin(subGameId:1, gameService: _gameService, userSettings: _userSettings, gameSession:_gameSession)},
				{2, () => new Plugin.VideoSlot.VideoSlotPlugin(subGameId:2, gameService: _gameService, userSettings: _userSettings, gameSession:_gameSession)},
				{3, () => new Plugin.VideoSlot.VideoSlot3(gameService: _gameService, userSettings: _userSettings, gameSession:_gameSession)},
				{5, () => new Plugin.VideoSlot.VideoSlotPlugin(subGameId:5, gameService: _gameService, userSettings: _userSettings, gameSession:_gameSession)},
				{6, () => new Plugin.VideoSlot.VideoSlot6(gameService: _gameService, userSettings: _userSettings, gameSession:_gameSession)},
				{7, () => new Plugin.VideoSlot.VideoSlot7(gameService: _gameService, userSettings: _userSettings, gameSession:_gameSession)},
				{8, () => new Plugin.VideoSlot.VideoSlot8(gameService: _gameService, userSettings: _userSettings, gameSession:_gameSession)},
				{9, () => new Plugin.VideoSlot.VideoSlot9(gameService: _gameService, userSettings: _userSettings, gameSession:_gameSession)},
				{10, () => new Plugin.VideoSlot.VideoSlot10(gameService: _gameService, userSettings: _userSettings, gameSession:_gameSession)},
				{11, () => new Plugin.VideoSlot.VideoSlotPlugin(subGameId:11, gameService: _gameService, userSettings: _userSettings, gameSession:_gameSession)},
				{12, () => new Plugin.VideoSlot.VideoSlot12(gameService: _gameService, userSettings: _userSettings, gameSession:_gameSession)},
				{13, () => new Plugin.VideoSlot.VideoSlotPlugin(subGameId:13, gameService: _gameService, userSettings: _userSettings, gameSession:_gameSession)},
				{14, () => new Plugin.VideoSlot.VideoSlot14(gameService: _gameService, userSettings: _userSettings, gameSession:_gameSession)},
				{15, () => new Plugin.VideoSlot.VideoSlotPlugin(subGameId:15, gameService: _gameService, userSettings: _userSettings, gameSession:_gameSession)},
				{16, () => new Plugin.VideoSlot.VideoSlot16(gameService: _gameService, userSettings: _userSettings, gameSession:_gameSession)},
				{17, () => new Plugin.VideoSlot.VideoSlot17(gameService: _gameService, userSettings: _userSettings, gameSession:_gameSession)},
				{18, () => new Plugin.VideoSlot.VideoSlot18(gameService: _gameService, userSettings: _userSettings, gameSession:_gameSession)},
				{19, () => new Plugin.VideoSlot.VideoSlot19(gameService: _gameService, userSettings: _userSettings, gameSession:_gameSession)},
				{20, () => new Plugin.VideoSlot.VideoSlot20(gameService: _gameService, userSettings: _userSettings, gameSession:_gameSession)},
				{21, () => new Plugin.VideoSlot.VideoSlot21(gameService: _gameService, userSettings: _userSettings, gameSession:_gameSession)},
				{22, () => new Plugin.VideoSlot.VideoSlot22(gameService: _gameService, userSettings: _userSettings, gameSession:_gameSession)},
				{23, () => new Plugin.VideoSlot.VideoSlot23(gameService: _gameService, userSettings: _userSettings, gameSession:_gameSession)},
				{24, () => new Plugin.VideoSlot.VideoSlotPlugin(subGameId:24, gameService: _gameService, userSettings: _userSettings, gameSession:_gameSession)},
				{25, () => new Plugin.VideoSlot.VideoSlot25(gameService: _gameService, userSettings: _userSettings, gameSession:_gameSession)},
				{26, () => new VideoSlot26(gameService: _gameService, userSettings: _userSettings, gameSession:_gameSession)},
				{27, () => new Plugin.VideoSlot.VideoSlotPlugin(subGameId:27, gameService: _gameService, userSettings: _userSettings, gameSession:_gameSession)},
				{28, () => new Plugin.VideoSlot.VideoSlot28(gameService: _gameService, userSettings: _userSettings, gameSession:_gameSession)},
				{29, () => new Plugin.VideoSlot.VideoSlot29(gameService: _gameService, userSettings: _userSettings, gameSession:_gameSession)},
				{30, () => new Plugin.VideoSlot.VideoSlot30(gameService: _gameService, userSettings: _userSettings, gameSession:_gameSession)},
				{31, () => new Plugin.VideoSlot.VideoSlot31(gameService: _gameService, userSettings: _userSettings, gameSession:_gameSession)},
				{32, () => new Plugin.VideoSlot.VideoSlot32(gameService: _gameService, userSettings: _userSettings, gameSession:_gameSession)},
				{33, () => new Plugin.VideoSlot.VideoSlot33(gameService: _gameService, userSettings: _userSettings, gameSession:_gameSession)},
				{34, () => new Plugin.VideoSlot.VideoSlot34(gameService: _gameService, userSettings: _userSettings, gameSession:_gameSession)},
				{35, () => new Plugin.VideoSlot.VideoSlot35(gameService: _gameService, userSettings: _userSettings, gameSession:_gameSession)},
				{36, () => new Plugin.VideoSlot.VideoSlot36(gameService: _gameService, userSettings: _userSettings, gameSession:_gameSession)},
				{39, () => new Plugin.VideoSlot.VideoSlot39(gameService: _gameService, userSettings: _userSettings, gameSession:_gameSession)},
				{40, () => new Plugin.VideoSlot.VideoSlot40(gameService: _gameService, userSettings: _userSettings, gameSession:_gameSession)},
                {56, () => new Plugin.VideoSlot.VideoSlot56Hockey(gameService: _gameService, userSettings: _userSettings, gameSession:_gameSession)},
				{41, () => new Plugin.VideoSlot.VideoSlot41(gameService: _gameService, userSettings: _userSettings, gameSession:_gameSession)},
				{42, () => new Plugin.VideoSlot.VideoSlot42(gameService: _gameService, userSettings: _userSettings, gameSession:_gameSession)},
				{43, () => new Plugin.VideoSlot.VideoSlot43(gameService: _gameService, userSettings: _userSettings, gameSession:_gameSession)},
				{48, () => new Plugin.VideoSlot.VideoSlot48(gameService: _gameService, userSettings: _userSettings, gameSession:_gameSession)},
			};
		}

		/// <summary>
		/// Most bonus games take the game service and the start parameters; id 7 also gets the game
		/// session and the avatar loader. This table's ids differ from the slot table: 4 has a
		/// bonus game but no slot, and 29 has a slot but no bonus game.
		/// </summary>
		private void RegisterMiniGames()
		{
			_miniGames = new Dictionary<int, Func<StartParams, IPlugin>>
			{
				{1, startParams => new MiniGame.MiniGame1(_gameService, startParams)},
				{2, startParams => new MiniGame.MiniGame2(_gameService, startParams)},
				{3, startParams => new MiniGame.MiniGame3(_gameService, startParams)},
				{4, startParams => new MiniGame.MiniGame4(_gameService, startParams)},
				{5, startParams => new MiniGame.MiniGame5(_gameService, startParams)},
				{6, startParams => new MiniGame.MiniGame6(_gameService, startParams)},
				{7, startParams => new MiniGame.MiniGame7(_gameService, _gameSession, startParams, _userAvatarLoader)},
				{8, startParams => new MiniGame8(_gameService, startParams)},
				{9, startParams => new MiniGame9(_gameService, startParams)},
                {10, startParams => new MiniGame.MiniGame10(_gameService, startParams)},
                {11, startParams => new MiniGame11(_gameService, startParams)},
                {12, startParams => new MiniGame.MiniGame12(_gameService, startParams)},
                {13, startParams => new MiniGame13(_gameService, startParams)},
                {14, startParams => new MiniGame14(_gameService, startParams)},
				{15, startParams => new MiniGame.MiniGame15(_gameService, startParams)},
				{16, startParams => new MiniGame16(_gameService, startParams)},
				{17, startParams => new MiniGame17(_gameService, startParams)},
				{18, startParams => new MiniGame18(_gameService, startParams)},
				{19, startParams => new MiniGame19(_gameService, startParams)},
				{20, startParams => new MiniGame20(_gameService, startParams)},
				{22, startParams => new MiniGame22(_gameService, startParams)},
				{23, startParams => new MiniGame23(_gameService, startParams)},
				{24, startParams => new MiniGame24(_gameService, startParams)},
				{25, startParams => new MiniGame25(_gameService, startParams)},
				{26, startParams => new MiniGame26(_gameService, startParams)},
				{27, startParams => new MiniGame27(_gameService, startParams)},
				{28, startParams => new MiniGame28(_gameService, startParams)},
				{30, startParams => new MiniGame.MiniGameWaikikiTiki(_gameService, startParams)},
				{31, startParams => new MiniGame.MiniGame31(_gameService, startParams)},
				{32, startParams => new MiniGame.MiniGame32(_gameService, startParams)},
				{33, startParams => new MiniGame.MiniGame33(_gameService, startParams)},
				{34, startParams => new MiniGame.MiniGame34(_gameService, startParams)},
				{35, startParams => new MiniGame.MiniGameWild70s(_gameService, startParams)},
				{36, startParams => new Minigame.MiniGame36(_gameService, startParams)},
                {39, startParams => new Minigame.MiniGame39(_gameService, startParams)},
                {40, startParams => new MiniGame40(_gameService, startParams)},
                {56, startParams => new Minigame.MiniGame56Hockey(_gameService, startParams)},
                {41, startParams => new Minigame.MiniGame41(_gameService, startParams)},
                {43, startParams => new Minigame.MiniGame43.MiniGame43(_gameService, startParams)},
				{48, startParams => new Minigame.MiniGame48(_gameService, startParams)},
                {45, startParams => new Minigame.MiniGame45(_gameService, startParams)},
                {50, startParams => new Minigame.MiniGame50(_gameService, startParams)},
                {51, startParams => new Minigame.MiniGame51(_gameService, startParams)},
                {52, startParams => new Minigame.MiniGame52(_gameService, startParams)},
                {53, startParams => new Minigame.MiniGame53(_gameService, startParams)},
                {58, startParams => new Minigame.MiniGame58(_gameService, startParams)},
                {55, startParams => new Minigame.MiniGame55(_gameService, startParams)},
                {54, startParams => new Minigame.MiniGame54(_gameService, startParams)},
                {60, startParams => new Minigame.MiniGame60(_gameService, startParams)},
                {63, startParams => new Minigame.MiniGame63(_gameService, startParams)},
                {65, startParams => new Minigame.MiniGame65(_gameService, startParams)},
                {68, startParams => new Minigame.MiniGame68(_gameService, startParams)},
                {69, startParams => new Minigame.MiniGame69(_gameService, startParams)},
                {75, startParams => new Minigame.MiniGame75(_gameService, startParams)},
                {76, startParams => new Minigame.MiniGame76(_gameService, startParams)},
                {80, startParams => new Minigame.MiniGame80(_gameService, startParams)},
                {81, startParams => new Minigame.MiniGame81(_gameService, startParams)},
                {83, startParams => new Minigame.MiniGame83(_gameService, startParams)},
                {85, startParams => new Minigame.MiniGame85(_gameService, startParams)},
                {86, startParams => new Minigame.MiniGame86(_gameService, startParams)},
                {91, startParams => new Minigame.MiniGame91(_gameService, startParams)},
                {92, startParams => new Minigame.MiniGame92(_gameService, startParams)},
                {97, startParams => new Minigame.MiniGame97(_gameService, startParams)},
                {100, startParams => new Minigame.MiniGame100(_gameService, startParams)},
                {101, startParams => new Minigame.MiniGame101(_gameService, startParams)},
                {102, startParams => new Minigame.MiniGame102(_gameService, startParams)},
                {103, startParams => new Minigame.MiniGame103(_gameService, startParams)},
                {104, startParams => new Minigame.MiniGame104(_gameService, startParams)},
                {105, startParams => new Minigame.MiniGame105(_gameService, startParams)},
                {106, startParams => new Minigame.MiniGame106(_gameService, startParams)},
                {107, startParams => new Minigame.MiniGame107(_gameService, startParams)}
			};
		}

        /// <summary>
        /// Keys decompose as sub-type * 10 + bonus id: 861, 862 and 863 come from sub-type 86 with
        /// bonus ids 1 to 3, and 1111 from sub-type 111 with bonus id 1.
        /// </summary>
        private void RegisterProgressiveMiniGames()
        {
            _progressiveMiniGames = new Dictionary<int, Func<StartParams, IPlugin>>
            {
                {861, startParams => new Minigame.MiniGame861(_gameService, startParams)},
                {862, startParams => new Minigame.MiniGame862(_gameService, startParams)},
                {863, startParams => new Minigame.MiniGame863(_gameService, startParams)},
                {1111, startParams => new Minigame.MiniGame1111(_gameService, startParams)},
            };
        }

        /// <summary>
        /// Requires both minAppVersion and maxAppVersion to be non-null and non-empty. The strings
        /// are only checked for presence, not compared with anything, so a registered slot with
        /// either one missing is still reported as unsupported.
        /// </summary>
        public virtual bool IsSlotSupported(GameSubType gameInfo)
        {
            if (string.IsNullOrEmpty(gameInfo.minAppVersion) || string.IsNullOrEmpty(gameInfo.maxAppVersion))
                return false;

            return _slots.ContainsKey(gameInfo.gameSubTypeId);
        }

        /// <summary>
        /// Indexes the table directly, so an unregistered id throws KeyNotFoundException; check
        /// IsSlotSupported or ContainsSlotGame first. Each call runs the factory and returns a new
        /// plugin.
        /// </summary>
        public IPlugin CreateSlot(GameSubType gameInfo)
		{
			return _slots [gameInfo.gameSubTypeId] ();
		}

		/// <summary>
		/// Looks only at the regular bonus table and ignores progressive keys, so true here does
		/// not mean CreateBonusGame will succeed for a positive ProgressiveBonusId.
		/// </summary>
		public bool IsBonusGameSupported (int gameSubTypeId)
		{
			return _miniGames.ContainsKey (gameSubTypeId);
		}

        /// <summary>
        /// Picks the table from StartParams.ProgressiveBonusId: zero or below uses the regular
        /// table with the plain sub-type id, and above zero uses the progressive table with the
        /// combined key. A key that is not in the chosen table throws KeyNotFoundException.
        /// </summary>
        public IPlugin CreateBonusGame(GameSubType gameInfo, StartParams startParams)
        {
            var progressiveBonusId = startParams.ProgressiveBonusId;

            if (progressiveBonusId <= 0)
            {
                return _miniGames[gameInfo.gameSubTypeId](startParams);
            }

            // Example: sub-type 86 with ProgressiveBonusId 2 gives 86 * 10 + 2 = 862; sub-type 111
            // with bonus id 1 gives 1111.
            return _progressiveMiniGames[gameInfo.gameSubTypeId * PROGRESSIVE_ID_MULTIPLIER + progressiveBonusId](startParams);
        }

	    /// <summary>
	    /// Bonus games share their slot's title, so this forwards to GetSlotName, including any
	    /// subclass override of it.
	    /// </summary>
	    public string GetBonusGameName(int gameSubTypeId)
	    {
	        return GetSlotName(gameSubTypeId);
	    }

	    /// <summary>
	    /// Returns titles by sub-type id; ids without a case, such as 37 or 52, return string.Empty
	    /// rather than null. The titled ids are not the same set as the registered slots: 4 and 57
	    /// have titles but no slot factory.
	    /// </summary>
	    public virtual string GetSlotName(int gameSubTypeId)
		{
			switch (gameSubTypeId)
			{
				case 1:
					return "Route to Riches";
				case 2:
					return "Roman Triumphs";
				case 3:
					return "Invasion From Outerspace";
				case 4:
					return "Cleopatra\'s Quest";
				case 5:
					return "Iceberg Bonanza";
				case 6:
					return "Haunted House";
				case 7:
					return "WSOP Reels";
				case 8:
					return "Vegas Weddings";
				case 9:
					return "Master of Impossible";
				case 10:
					return "ChaMillion";
				case 11:
					return "Reel Investigations";
				case 12:
					return "Pirate\'s Luck";
				case 13:
					return "Zombie Picnic";
				case 14:
					return "Pink Panther";
				case 15:
					return "Bounty Reef";
				case 16:
					return "Liberty Bell";
				case 17:
					return "Dr. Madspin";
				case 18:
					return "Richie Rich";
				case 19:
					return "Lucky Spirits";
				case 20:
					return "Candy Shop";
				case 21:
					return "Elvis";
				case 22:
					return "Kabuki Knockout";
				case 23:
					return "Safe Bet";
				case 24:
					return "Glitter Girls";
				case 25:
					return "Bunny Barn";
				case 26:
					return "Treasures of Sinbad";
				case 27:
					return "Cash Catch";
				case 28:
					return "Magoo\'s Millions";
				case 29:
					return "Foxtrot Follies";
				case 30:
					return "Waikiki Tiki";
				case 31:
					return "Beautiful Bandits";
				case 32:
					return "Reel Destiny";
				case 33:
					return "Gorilla Gold";
				case 34:
					return "Meowza!";
				case 35:
					return "Wild70s";
				case 36:
					return "Music of Phantom";
				case 39:
					return "Lucky in Paris";
                case 56:
                    return "Hockey Heroes";
				case 40:
					return "Merry Spins";
				case 42:
					return "Tropical Fantasy";
				case 41:
					return "Space Bowling";
				case 43:
					return "Midnight Fiesta";
				case 48:
					return "Crazy Goblin Gold";
				case 45:
					return "Geisha & Samurai";
				case 50:
					return "Pirates in the Sky";
				case 51:
					return "High Class Hogs";
				case 57:
					return "Aladdin Tale";
				default:
					break;
			}
			return string.Empty;
		}

		/// <summary>
		/// Does the same table lookup as the last step of IsSlotSupported but skips the
		/// version-string check, so it can return true where IsSlotSupported returns false.
		/// </summary>
		public virtual bool ContainsSlotGame (GameSubType gameInfo)
		{
			return _slots.ContainsKey(gameInfo.gameSubTypeId);
		}
    }
}
