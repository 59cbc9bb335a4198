/*
 * Loads and caches, per sub-game id, a list of reel engine configs, each made by cloning the
 * default config and loading one entry of the sub-game's "gameConfigs" JSON array over it.
 * GetMultiConfigs checks the static cache under a lock. On a miss it calls LoadDefaultConfig and
 * returns null without caching when that returns true; otherwise it loads, stores and returns the
 * list.
 */
using System.Collections.Generic;
using Evtero;
using Evtero.Content;
using NewReelsEngine.Config;
using Newtonsoft.Json.Linq;
using Plugin.VideoSlot;

namespace Plugin.Common.Slot.MultiEngine
{
	internal class MultiEngineConfigManager : ReelsEngineConfigManager
	{
		private static readonly Dictionary<int, List<ReelsEngineConfig>> _multiConfigs = new Dictionary<int, List<ReelsEngineConfig>>();
		
		public static List<ReelsEngineConfig> GetMultiConfigs(Game game, int subGameId)
		{
			lock (_multiConfigs)
			{
				List<ReelsEngineConfig> multiConfig;
				if (_multiConfigs.TryGetValue(subGameId, out multiConfig))
				{
					return multiConfig;
				}
			}
			
			var defaultLoaded = LoadDefaultConfig(game, true);
			
			if (defaultLoaded)
			{
				return null;
			}
			
			var configs = LoadMultiConfigs(game, subGameId);
			
			lock (_multiConfigs)
			{
				_multiConfigs[subGameId] = configs;
			}
			
			return configs;
		}

		static List<ReelsEngineConfig> LoadMultiConfigs(Game game, int subGameId)
		{
			string prefix = string.Format(GAME_COMMON_PATTERN, subGameId);

			using (var commonContentManager = CompositeContentManager.Build(game, null, prefix))
			{
				List<ReelsEngineConfig> configs = new List<ReelsEngineConfig>();
				var gameConfig = LoadJsonFromFile(commonContentManager, SLOT_GAME_CONFIG);

				foreach (var subConfigToken in gameConfig["gameConfigs"].Children())
				{
					var multiConfig = _defaultConfig.Clone();
					
					// Each child must be a JSON object, since the cast throws otherwise; the
					// configs keep the array's order.
					multiConfig.Load((JObject)subConfigToken);
					
					configs.Add(multiConfig);
				}

				return configs;
			}
		}
	}
}
