/*
 * Keeps one pending asset-switch request and applies it when TryToSwitchAssets is called. The
 * constructor seeds a request for the special package. The package-download and feature-status
 * events then replace it with fresh requests. TryToSwitchAssets either swaps the resource manager
 * to the special or default assets and refreshes the game icon factory, or leaves the request
 * waiting. A request is consumed only once it has been applied, so events that arrive later queue
 * a new switch for the next call.
 */
using System;
using System.Collections.Concurrent;
using BrivaRix.Common.FeaturesChecker;
using Slots.Common;
using Slots.Common.Machines;
using XLog;

namespace BrivaRix.Common
{
    public class SpecialAssetsSwitcher : IDisposable
    {
        /// <summary>
        /// Snapshot of what the next switch should do; RenameTmpFile is passed unchanged to
        /// ResourceManager.SwitchToSpecialAssets.
        /// </summary>
        class AssetsSwitchRequest
        {
            public bool IsSwitchToSpecialAssetsPackage;
            public string SpecialAssetsFileName;
            public bool RenameTmpFile;

            public AssetsSwitchRequest(bool isSwitchToSpecialAssetsPackage, string fileName, bool renameTmpFile) {
                IsSwitchToSpecialAssetsPackage = isSwitchToSpecialAssetsPackage;
                SpecialAssetsFileName = fileName;
                RenameTmpFile = renameTmpFile;
            }
        }

        readonly FeaturesChecker.FeaturesChecker _featuresChecker;
        readonly ISpecialAssetsManager _specialAssetsManager;
        readonly ResourceManager _resourceManager;
        readonly ScreenFactory _screenFactory;

        /// <summary>
        /// Null once the last request has been applied; non-null means a switch is still due.
        /// </summary>
        AssetsSwitchRequest _assetsSwitchRequest;

        public SpecialAssetsSwitcher(ISpecialAssetsManager specialAssetsManager, ResourceManager resourceManager, ScreenFactory screenFactory, FeaturesChecker.FeaturesChecker featuresChecker) {
            _specialAssetsManager = specialAssetsManager;
            _specialAssetsManager.OnPackageDownloaded += OnPackageDownloaded;
            _resourceManager = resourceManager;
            _screenFactory = screenFactory;
            _featuresChecker = featuresChecker;
            _featuresChecker.OnFeatureStatusChanged += OnFeatureStatusChanged;
            _assetsSwitchRequest = new AssetsSwitchRequest(true, "package_ny.zip", false);
        }

        public void TryToSwitchAssets() {
            if (_assetsSwitchRequest == null) return;
            
            // The request is kept here, not cleared, so it can still be applied on a later call
            // once the feature turns on or the current package changes.
            if (!_featuresChecker.IsEnabled(FeatureType.SpecialAssets) && _resourceManager.CurrentPackageName == "package.zip") {
                // Do not try to resolve due to feature status is unknown or disabled
                return;
            }

            // A request for the special package still falls back to default assets when the
            // feature is not enabled at this moment.
            if (_assetsSwitchRequest.IsSwitchToSpecialAssetsPackage && _featuresChecker.IsEnabled(FeatureType.SpecialAssets))
                _resourceManager.SwitchToSpecialAssets(_assetsSwitchRequest.SpecialAssetsFileName, _assetsSwitchRequest.RenameTmpFile);
            else
                _resourceManager.SwitchToDefaultAssets();
            _screenFactory.UpdateGameIconFactory();
            _assetsSwitchRequest = null;
        }

        void OnPackageDownloaded(string fileName) {
            // Only a download of this exact file name creates a request, and that request sets
            // RenameTmpFile.
            if (fileName == "package_ny.zip") _assetsSwitchRequest = new AssetsSwitchRequest(true, fileName, true);
        }

        void OnFeatureStatusChanged(FeatureType type, FeatureStatus oldStatus, FeatureStatus newStatus) {
            if (type != FeatureType.SpecialAssets) return;
            _specialAssetsManager.IsSpecialAssetsFeatureActive = newStatus == FeatureStatus.Enable;
            // Carries the rename flag over from a pending request, so a download followed by a
            // status change still renames. For example, a download gives (true, "package_ny.zip",
            // true), and a later disable gives (false, "package.zip", true). If the request was
            // already applied, the flag is false.
            bool tmpPackageDownloaded = _assetsSwitchRequest?.RenameTmpFile ?? false;
            if (newStatus == FeatureStatus.Enable) {
                _assetsSwitchRequest = new AssetsSwitchRequest(true, "package_ny.zip", tmpPackageDownloaded);
            } else {
                _assetsSwitchRequest = new AssetsSwitchRequest(false, "package.zip", tmpPackageDownloaded);
            }
        }

        /// <summary>
        /// Unsubscribes both handlers added in the constructor, so neither event source calls into
        /// this instance afterwards.
        /// </summary>
        public void Dispose() {
            _specialAssetsManager.OnPackageDownloaded -= OnPackageDownloaded;
            _featuresChecker.OnFeatureStatusChanged -= OnFeatureStatusChanged;
        }
    }
}
