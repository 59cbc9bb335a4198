namespace Slots.Common.RemoteAssets
{
    /// <summary>
    /// The pre-lobby's name for the feature package downloader, DownloadAssetsController.
    /// </summary>
    public abstract class FeaturesUpdater
    {
        public abstract void InitFeatures();

        public abstract void UpdateFeatures();
    }
}
