namespace Slots.Common.AppsFlyer
{
    /// <summary>
    /// Install attribution (AppsFlyer).
    /// </summary>
    public interface IAppsFlyerService
    {
        void Initialize();

        void TrackInstall();
    }
}
