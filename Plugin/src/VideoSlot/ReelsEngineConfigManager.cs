/*
 * Builds and caches reels-engine configurations for each sub-game. GetConfig returns a cached
 * entry or calls LoadInternal. LoadInternal first makes sure a shared default config is loaded,
 * then reads the sub-game JSON and loads it into a clone of that default. JSON is looked for first
 * as slot/game_config.json in the sub-game's own asset pack, then as slot/nre/<name> in a shared
 * game_common content manager. The default config and the shared content manager are each created
 * once, under sm_lock with a double check, while the per-sub-game cache uses its own lock.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Collections.Generic;
using System.IO;
using Evtero.Content;
using Plugin.Common;
using Evtero;
using NewReelsEngine.Config;

namespace Plugin.VideoSlot
{
    public class ReelsEngineConfigManager
    {
        protected const string GAME_COMMON_PATTERN = "game{0}_common";
        private const string DEFAULT_CONFIG_PATTERN = "default_config.json";
        protected const string SLOT_GAME_CONFIG = "slot/game_config.json";

        /// <summary>
        /// Keyed by sub-game id. A null result from LoadInternal is stored too, so later calls
        /// return that null without loading again.
        /// </summary>
        private static readonly Dictionary<int, ReelsEngineConfig> sm_configs = new Dictionary<int, ReelsEngineConfig>();
        private static IContentManager sm_contentManager = null;

        private static readonly object sm_lock = new object();
        protected static ReelsEngineConfig _defaultConfig;

        public static ReelsEngineConfig GetConfig(Game game, int subGameId)
        {
            lock (ReelsEngineConfigManager.sm_configs)
            {
                ReelsEngineConfig config;

                if (ReelsEngineConfigManager.sm_configs.TryGetValue(subGameId, out config))
                {
                    return config;
                }
            }

            // Loading runs outside the lock, so two threads that miss at the same time may both
            // load; the later store replaces the earlier one.
            var reelsConfig = LoadInternal(game, subGameId, true);

            lock (ReelsEngineConfigManager.sm_configs)
            {
                ReelsEngineConfigManager.sm_configs[subGameId] = reelsConfig;
            }

            return reelsConfig;
        }

        private static ReelsEngineConfig LoadInternal(Game game, int subGameId, bool force)
        {
            // True here means the default could not be read; with no default to clone, there is no
            // sub-game config either.
            if (LoadDefaultConfig(game, force))
            {
                return null;
            }

            // For sub-game 7 this gives the fallback file game_config_7.json and the asset pack
            // game7_common.
            var configName = string.Format("game_config_{0}.json", subGameId);
            var assetsName = string.Format(GAME_COMMON_PATTERN, subGameId);
            var data = Load(game, configName, assetsName, force);

            if (data == null)
            {
                return null;
            }

            // The sub-game data is loaded into a clone rather than into _defaultConfig itself.
            var result = _defaultConfig.Clone();
            result.Load(data);
           
            return result;
        }

        /// <summary>
        /// Returns true only when the default JSON was not found. _defaultConfig then stays null,
        /// so the next call tries again.
        /// </summary>
        protected static bool LoadDefaultConfig(Game game, bool force)
        {
            if (_defaultConfig == null)
            {
                lock (sm_lock)
                {
                    if (_defaultConfig == null)
                    {
                        var reelsConfig = new ReelsEngineConfig();
                        var data = Load(game, DEFAULT_CONFIG_PATTERN, string.Empty, force);

                        if (data == null)
                        {
                            return true;
                        }

                        reelsConfig.Load(data);
                        _defaultConfig = reelsConfig;
                        
                    }
                }
            }
            
            return false;
        }

        private static JObject Load(Game game, string configName, string assetsName, bool force)
        {
            // With force false nothing is read, and the result is null.
            return !force ? null : LoadLocal(game, configName, assetsName);
        }

        private static JObject LoadLocal(Game game, string configName, string assetsName)
        {
            if (sm_contentManager == null)
            {
                lock (sm_lock)
                {
                    if (sm_contentManager == null)
                    {
                        sm_contentManager = CompositeContentManager.Build(game, null, "game_common");
                    }
                }
            }

            // The default config passes an empty asset name, so it reads only
            // slot/nre/default_config.json from the shared manager.
            if (!string.IsNullOrEmpty(assetsName))
            {
                // first try to get local config from assets dir
                using (IContentManager contentManager = CompositeContentManager.Build(game, null, assetsName))
                {
                    var assetJson = LoadJsonFromFile(contentManager, ReelsEngineConfigManager.SLOT_GAME_CONFIG);

                    if (assetJson != null)
                    {
                        return assetJson;
                    }
                }
            }

            return LoadJsonFromFile(sm_contentManager, "slot/nre/" + configName);
        }

        /// <summary>
        /// A null manager or a missing file gives null; otherwise the whole stream is read and
        /// parsed as one JSON object.
        /// </summary>
        protected static JObject LoadJsonFromFile(IContentManager contentManager, string fileName)
        {
            if (contentManager == null)
            {
                return null;
            }

            using (Stream stream = contentManager.OpenStream(fileName))
            {
                if (stream == null)
                {
                    return null;
                }

                using (StreamReader streamReader = new StreamReader(stream))
                {
                    return JsonConvert.DeserializeObject<JObject>(streamReader.ReadToEnd());
                }
            }
        }
    }
}
