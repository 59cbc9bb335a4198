using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using ApiCommunication.Http;
using Core.Http;

namespace Slots.Common.Config
{
    /// <summary>
    /// The client-wide settings (HTTP retries, compression, optional SDKs), read from the dynamic
    /// config of the selected stage by Initialize; defaults until then.
    /// </summary>
    public class GlobalClientSettings : IClientHttpSettings
    {
        private readonly DynamicConfig _dynamicConfig;

        public GlobalClientSettings(DynamicConfig dynamicConfig)
        {
            _dynamicConfig = dynamicConfig;
            CoreHttpSettings = new HttpSettings();
            MinimalResponseTimesInMs = new long[] { 2000, 4000, 8000 };
            NetworkCheckIntervalMs = 500;
        }

        public HttpSettings CoreHttpSettings { get; private set; }

        /// <summary>
        /// One entry per retry of a request that got no reply ("http:minimal_response_times_ms",
        /// comma separated).
        /// </summary>
        public long[] MinimalResponseTimesInMs { get; private set; }

        public long NetworkCheckIntervalMs { get; private set; }

        public bool IsPerionEnabled { get; private set; }

        public Task Initialize()
        {
            var times = _dynamicConfig.GetValueAsString("http:minimal_response_times_ms");
            if (!string.IsNullOrEmpty(times))
            {
                MinimalResponseTimesInMs = times.Split(',').Select(t => long.Parse(t.Trim(), CultureInfo.InvariantCulture)).ToArray();
            }
            long interval;
            if (long.TryParse(_dynamicConfig.GetValueAsString("http:network_check_interval_ms"), NumberStyles.Integer, CultureInfo.InvariantCulture, out interval))
            {
                NetworkCheckIntervalMs = interval;
            }
            CoreHttpSettings.IsCompressionEnabled = _dynamicConfig.GetValueAsString("http:compression_enabled") == "true";
            IsPerionEnabled = _dynamicConfig.GetValueAsString("other:perion_enabled") == "true";
            return Task.CompletedTask;
        }
    }
}
