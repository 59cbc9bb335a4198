// Game server stand-in (see Server): the machines' reel shapes, read from the configs the app ships.
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace GameServer
{
    /// <summary>
    /// The reel configs the app ships (BrivaRix.Android/Assets, embedded here), read as the app's
    /// ReelsEngineConfigManager reads them: a machine's own game{id}_common/slot/game_config.json (one
    /// config per reel set) first, else game_common's slot/nre/game_config_{id}.json, each over
    /// slot/nre/default_config.json. Each reel's height is its staticConfig's reelsHeight.
    /// </summary>
    public static class ReelConfigs
    {
        /// <summary>
        /// The rows of each reel of a machine; a machine of several reel sets shows them in one view
        /// as wide and as high as the largest.
        /// </summary>
        public static int[] Heights(int machineId)
        {
            var standard = Heights(Read("game_common/slot/nre/default_config.json"), null);
            var own = Read("game" + machineId + "_common/slot/game_config.json");
            if (own == null)
            {
                return Heights(Read("game_common/slot/nre/game_config_" + machineId + ".json"), standard);
            }
            var sets = own["gameConfigs"].Select(config => Heights((JObject)config, standard)).ToList();
            return Enumerable.Range(0, sets.Max(set => set.Length)).Select(reel => sets.Max(set => reel < set.Length ? set[reel] : 0)).ToArray();
        }

        private static int[] Heights(JObject config, int[] standard)
        {
            var heights = config == null ? null : config.SelectToken("staticConfig.reelsHeight");
            return heights == null ? standard : heights.ToObject<int[]>();
        }

        private static JObject Read(string name)
        {
            using (var stream = typeof(ReelConfigs).Assembly.GetManifestResourceStream(name))
            {
                return stream == null ? null : JsonConvert.DeserializeObject<JObject>(new StreamReader(stream).ReadToEnd());
            }
        }
    }
}
