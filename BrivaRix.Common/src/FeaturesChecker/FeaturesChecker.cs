// ReSharper disable AssignNullToNotNullAttribute
// ReSharper disable PossibleNullReferenceException
namespace BrivaRix.Common.FeaturesChecker
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Net.Http;
    using System.Threading.Tasks;

    using BrivaRix.Common.DeveloperTools;

    using Newtonsoft.Json;

    using Slots.Common;
    using Slots.Common.Config;
    using Slots.Common.DeviceInfo;
    using Slots.Common.Network;

    using XLog;

    public class FeaturesChecker : IFeaturesChecker
    {
        /// <summary>
        /// Every feature the client asks the server about. The cache starts with each of these set
        /// to Disable, and LoadFeatureStatuses always requests this full list.
        /// </summary>
        private static readonly FeatureType[] Features = {
            FeatureType.TutorialFeature,
            FeatureType.PersonalOfferFeature,
            FeatureType.AccountRestoration,
            FeatureType.SaContests,
            FeatureType.MachineManagement,
            FeatureType.NewRateUsTriggers,
            FeatureType.MegaWin,
            FeatureType.BigWin,
            FeatureType.FiveOfKind,
            FeatureType.PayToReplayBonusGame,
            FeatureType.AutoSpin,
            FeatureType.HourlyAndSuperBonus,
            FeatureType.TrButtonAnimation,
            FeatureType.GoldenRoom,
            FeatureType.TRS,
            FeatureType.PayToUnlockMachine,
            FeatureType.MysteryGiftGroupB,
            FeatureType.MysteryGiftGroupC,
            FeatureType.HouseBonus,
            FeatureType.MarketingArea,
            FeatureType.SpecialAssets,
            FeatureType.MiniGameAfterPurchase,
            FeatureType.SuperBonusRespin,
            FeatureType.TrsRebranding,
            FeatureType.DOS,
            FeatureType.DepositBox,
            FeatureType.NewPaymentPage,
            FeatureType.HyperPowerIndicator,
            FeatureType.BiggerAndBetterIndicators,
            FeatureType.Jackpot,
            FeatureType.JackpotEligibility,
            FeatureType.DoubleXpOnMaxBetIndicator,
            FeatureType.DownloadableAssets
        };

        private static readonly FeatureType[] FeaturesForDevBuildRegardlessFeatureChecker =
        {
        };

        private static readonly Logger Log = LogManager.Default.GetLogger(typeof(FeaturesChecker).Name);

        /// <summary>
        /// Replaced as a whole by LoadFeatureStatuses; until the first successful load, every
        /// listed feature reads as Disable.
        /// </summary>
        private Dictionary<FeatureType, FeatureStatus> _statusCache = Features.ToDictionary(feature => feature, _ => FeatureStatus.Disable);
        private readonly DynamicConfig _dynamicConfig;
        private readonly IDeviceInfo _deviceInfo;
        private readonly IUriResolver _uriResolver;
        private readonly GameSession _gameSession;
        /// <summary>
        /// Features turned off on the client unless the config force-enables them. The array is
        /// empty, so DisabledOnClient returns false for every feature.
        /// </summary>
        private static readonly FeatureType[] ClientsideDisabledFeatures =
        {
        };

        /// <summary>
        /// Arguments are the feature, its old status and its new status.
        /// </summary>
        public event Action<FeatureType, FeatureStatus, FeatureStatus> OnFeatureStatusChanged;

        public FeaturesChecker(DynamicConfig dynamicConfig, IDeviceInfo deviceInfo, IUriResolver uriResolver, GameSession gameSession)
        {
            this._dynamicConfig = dynamicConfig;
            this._deviceInfo = deviceInfo;
            this._uriResolver = uriResolver;
            this._gameSession = gameSession;
        }

        /// <summary>
        /// The URL is resolved again on each request, using the application version.
        /// </summary>
        private string FeaturesCheckerUrl
        {
            get { return this._uriResolver.GetFeatureCheckerUrl(this._deviceInfo.ApplicationVersion); }
        }

        /// <summary>
        /// Features absent from the cache read as Disable.
        /// </summary>
        public FeatureStatus GetStatus(FeatureType feature)
        {
            if (this._statusCache.ContainsKey(feature)) return this._statusCache[feature];
            return FeatureStatus.Disable;
        }

        public virtual bool IsEnabled(FeatureType feature)
        {
            if (this.DisabledOnClient(feature))
            {
                return false;
            }

            var status = this.GetStatus(feature);
            // DeveloperMode counts as enabled only while Dev.Instance reports dev mode, so
            // Dev.Initialize must have run before this branch is reached. Enable always counts;
            // Disable never does.
            return status == FeatureStatus.Enable || (status == FeatureStatus.DeveloperMode && Dev.Instance.IsDevMode);
        }

        private bool DisabledOnClient(FeatureType feature)
        {
            return ClientsideDisabledFeatures.Contains(feature) && !this.ForceEnabledInConfig(feature);
        }

        private bool ForceEnabledInConfig(FeatureType feature)
        {
            try
            {
                // Reads a key such as "other:enable_DepositBox", built from the enum name. A
                // missing value, or anything bool.Parse rejects, falls into the catch and yields
                // false, while "true" in any letter case yields true.
                return bool.Parse(this._dynamicConfig.GetValueAsString("other:enable_" + feature));
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Swaps in the fetched map. On a request or parse error the same cache object comes back,
        /// so the previous statuses stay in place.
        /// </summary>
        public async Task LoadFeatureStatuses()
        {
            this._statusCache = await this.CheckFeaturesInternal(Features);
        }


        private async Task<Dictionary<FeatureType, FeatureStatus>> CheckFeaturesInternal(params FeatureType[] features)
        {
            // An empty request yields an empty map without any network call.
            if (features == null || features.Length == 0)
            {
                return new Dictionary<FeatureType, FeatureStatus>();
            }

            // Every requested feature starts as Disable, so features the server leaves out of its
            // reply end up disabled.
            var dic = features.ToDictionary(feature => feature, _ => FeatureStatus.Disable);
            // Features are sent as their integer values joined by commas; for example, values 3
            // and 7 become "3,7".
            var featuresList = string.Join(",", features.Select(n => (int)n));

            bool isError = false;
            using (var httpClient = new HttpClientFactory().Create())
            {
                try
                {
                    var url = this.FeaturesCheckerUrl;
                    var data = this.GetPOSTData(featuresList);

                    HttpResponseMessage response = await httpClient.PostAsync(new Uri(url), new FormUrlEncodedContent(data));
                    // The status code is not inspected. Whatever body comes back goes to the JSON
                    // parser, and a parse failure lands in the catch below.
                    string httpResponse = await response.Content.ReadAsStringAsync();

                    Log.Debug(string.Format("Url = '{0}', Request = '{1}', Response = '{2}'", url, featuresList, httpResponse));

                    var obj = JsonConvert.DeserializeObject<FeaturesCheckerResponse>(httpResponse);

                    // A null object or a null result list is turned into an exception, so it
                    // follows the same error path as a failed request.
                    if (obj == null)
                    {
                        throw new Exception("Can't parse json from server!");
                    }
                    if (obj.result == null)
                    {
                        throw new Exception("Can't parse json from server!");
                    }

                    foreach (var pair in obj.result)
                    {
                        // Null entries and ids of zero or less are skipped. An id outside the
                        // requested list is still added to the map.
                        if (pair != null && pair.featureId > 0)
                        {
                            var feature = (FeatureType)pair.featureId;
                            // Any listed feature is on; the developerMode flag only decides
                            // between Enable and DeveloperMode. For example, featureId 5 with
                            // developerMode true sets feature 5 to DeveloperMode.
                            var status = pair.developerMode ? FeatureStatus.DeveloperMode : FeatureStatus.Enable;
                            dic[feature] = status;
                        }
                    }
                }
                catch (Exception e)
                {
                    // Errors are logged and flagged instead of rethrown, so exceptions from the
                    // request and from parsing do not reach callers.
                    Log.Error("Error Get Features data:", e);
                    isError = true;
                }
            }

            if (isError)
            {
                // Returning the current cache keeps the previous statuses; before the first
                // successful load, that means every feature is Disable.
                return this._statusCache;
            }

            // Change events fire before LoadFeatureStatuses stores the new map. They fire only for
            // keys already in the old cache whose status differs, so features new to the map raise
            // nothing.
            if (this.OnFeatureStatusChanged != null)
            {
                foreach (var pair in this._statusCache)
                {
                    FeatureStatus newStatus;
                    if (dic.TryGetValue(pair.Key, out newStatus))
                    {
                        if (pair.Value != newStatus)
                        {
                            this.OnFeatureStatusChanged(pair.Key, pair.Value, newStatus);
                        }
                    }
                }
            }

            return dic;
        }

        /// <summary>
        /// Form fields for the POST. The sequence is lazy, so the session values are read while the
        /// form content is built inside the try, and a failure there follows the error path.
        /// </summary>
        private IEnumerable<KeyValuePair<string, string>> GetPOSTData(string features)
        {
            yield return new KeyValuePair<string, string>("wanted_features", features);
            yield return new KeyValuePair<string, string>("client_type_id", ((int)this._gameSession.ClientType).ToString());
            yield return new KeyValuePair<string, string>("cmd", "usersegm/get_available_features.do");
            yield return new KeyValuePair<string, string>("user_id", this._gameSession.SessionInfo.userDbId.ToString());
            yield return new KeyValuePair<string, string>("user_sn_id", this._gameSession.SessionInfo.userSnId);
            yield return new KeyValuePair<string, string>("client_version", this._deviceInfo.ApplicationVersion);
            yield return new KeyValuePair<string, string>("session_id", this._gameSession.SessionInfo.sessionId);
        }

        /// <summary>
        /// Property names match the JSON keys of the reply; resultCode is deserialized but not read
        /// here.
        /// </summary>
        public class FeaturesCheckerResponse
        {
            public int resultCode { get; set; }
            public List<FeatureInfo> result { get; set; }
        }

        public class FeatureInfo
        {
            public int featureId { get; set; }
            public bool developerMode { get; set; }
        }


    }
}
