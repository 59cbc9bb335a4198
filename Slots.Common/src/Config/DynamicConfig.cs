using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;

namespace Slots.Common.Config
{
    /// <summary>
    /// The settings shipped with the app (dynamic_config.json next to it): for each stage (Prod,
    /// QA ...) a set of "section:key" values. Values are read from the selected stage.
    /// </summary>
    public class DynamicConfig : IDynamicConfig
    {
        public const string FileName = "dynamic_config.json";
        private const string DefaultStage = "Prod";

        private readonly Dictionary<string, Dictionary<string, string>> _stages;

        public DynamicConfig()
            : this(Path.Combine(AppContext.BaseDirectory, FileName))
        {
        }

        public DynamicConfig(string path)
        {
            _stages = File.Exists(path)
                ? JsonConvert.DeserializeObject<Dictionary<string, Dictionary<string, string>>>(File.ReadAllText(path))
                : new Dictionary<string, Dictionary<string, string>>();
            StageName = DefaultStage;
        }

        public string StageName { get; set; }

        /// <summary>
        /// The value of "section:key" in the selected stage; null when it has none.
        /// </summary>
        public string GetValueAsString(string key)
        {
            Dictionary<string, string> values;
            string value;
            if (_stages.TryGetValue(StageName ?? DefaultStage, out values) && values.TryGetValue(key, out value))
            {
                return value;
            }
            return null;
        }
    }
}
