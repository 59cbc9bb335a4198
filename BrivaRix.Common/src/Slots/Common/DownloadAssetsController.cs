using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using BrivaRix.Common.FeaturesChecker;
using Slots.Common.Config;
using Slots.Common.Events.RemoteAssets;
using Slots.Common.Machines;
using Slots.Common.RemoteAssets;
using XLog;

namespace Slots.Common
{
    /// <summary>
    /// Downloads the remote packages of the features that are on ("jackpot.zip",
    /// "deposit_box.zip", and the seasonal "package_ny.zip") into the remote assets storage, from
    /// the address set as "servers:remote_assets_url"; without that setting nothing is downloaded
    /// and the features wait for their packages.
    /// </summary>
    public class DownloadAssetsController : FeaturesUpdater, ISpecialAssetsManager
    {
        private const string RemoteAssetsUrlKey = "servers:remote_assets_url";
        private const string SpecialAssetsPackageName = "package_ny.zip";

        private static readonly Logger Log = LogManager.Default.GetLogger(typeof(DownloadAssetsController).Name);

        private static readonly Dictionary<RemoteFetureTypes, FeatureType> FeaturePackages = new Dictionary<RemoteFetureTypes, FeatureType>
        {
            { RemoteFetureTypes.jackpot, FeatureType.Jackpot },
            { RemoteFetureTypes.deposit_box, FeatureType.DepositBox },
        };

        private readonly RemoteAssetsManager _remoteAssetsManager;
        private readonly IFeaturesChecker _featuresChecker;
        private readonly DynamicConfig _dynamicConfig;
        private readonly IEventAggregator _eventAggregator;
        private List<RemoteFetureTypes> _enabledFeatures = new List<RemoteFetureTypes>();
        private bool _updating;
        private bool _specialAssetsDownloaded;

        public DownloadAssetsController(RemoteAssetsManager remoteAssetsManager, IFeaturesChecker featuresChecker, DynamicConfig dynamicConfig, IEventAggregator eventAggregator)
        {
            _remoteAssetsManager = remoteAssetsManager;
            _featuresChecker = featuresChecker;
            _dynamicConfig = dynamicConfig;
            _eventAggregator = eventAggregator;
        }

        public event Action<string> OnPackageDownloaded;

        public IStorage Storage
        {
            get { return _remoteAssetsManager.Storage; }
        }

        public bool IsSpecialAssetsFeatureActive { get; set; }

        /// <summary>
        /// The feature whose package is being downloaded (e.g. "deposit_box"); null when none is.
        /// </summary>
        public string CurrentDownloadingPackageName { get; private set; }

        /// <summary>
        /// Downloads the seasonal package once a run while its feature is on, as "package_ny.zip_tmp";
        /// the switcher renames it when it switches to it.
        /// </summary>
        public async Task Initialize()
        {
            if (_specialAssetsDownloaded || !(IsSpecialAssetsFeatureActive || _featuresChecker.IsEnabled(FeatureType.SpecialAssets)))
            {
                return;
            }

            if (await Download(SpecialAssetsPackageName, SpecialAssetsPackageName + "_tmp"))
            {
                _specialAssetsDownloaded = true;
                var handler = OnPackageDownloaded;
                if (handler != null)
                {
                    handler(SpecialAssetsPackageName);
                }
            }
        }

        /// <summary>
        /// Takes the features that are on from the last loaded feature statuses.
        /// </summary>
        public override void InitFeatures()
        {
            _enabledFeatures = FeaturePackages.Where(p => _featuresChecker.IsEnabled(p.Value)).Select(p => p.Key).ToList();
        }

        /// <summary>
        /// Downloads, one after the other, the packages of the features that are on and not yet
        /// stored; PackageReady tells the features after each.
        /// </summary>
        public override async void UpdateFeatures()
        {
            if (_updating)
            {
                return;
            }

            _updating = true;
            try
            {
                foreach (var feature in _enabledFeatures)
                {
                    var package = GetLocalPackageData(feature.ToString());
                    if (IsLocalFileValid(package.FileName))
                    {
                        continue;
                    }

                    CurrentDownloadingPackageName = feature.ToString();
                    if (await Download(package.FileName, package.FileName))
                    {
                        _eventAggregator.SendMessageAsync(new PackageReady(package));
                    }
                }
            }
            finally
            {
                CurrentDownloadingPackageName = null;
                _updating = false;
            }
        }

        public bool IsLocalFileValid(string fileName)
        {
            return Storage.FileExists(fileName) && Storage.GetFileSize(fileName) > 0;
        }

        public LocalPackageData GetLocalPackageData(string featureName)
        {
            return new LocalPackageData(featureName + ".zip");
        }

        /// <summary>
        /// Writes to a ".part" file first, so a broken download never replaces a stored package.
        /// </summary>
        private async Task<bool> Download(string packageName, string fileName)
        {
            var baseUrl = _dynamicConfig.GetValueAsString(RemoteAssetsUrlKey);
            if (string.IsNullOrEmpty(baseUrl))
            {
                return false;
            }

            var partFileName = fileName + ".part";
            try
            {
                using (var client = new HttpClientFactory().Create())
                using (var source = await client.GetStreamAsync(baseUrl + packageName).ConfigureAwait(false))
                using (var target = Storage.OpenFile(partFileName))
                {
                    target.SetLength(0);
                    await source.CopyToAsync(target).ConfigureAwait(false);
                }

                if (Storage.FileExists(fileName))
                {
                    Storage.DeleteFile(fileName);
                }
                Storage.RenameFile(partFileName, fileName);
                Storage.ApplyPlatformAttributes(fileName);
                return true;
            }
            catch (Exception e)
            {
                Log.Warn("Package " + packageName + " was not downloaded", e);
                return false;
            }
        }
    }
}
