namespace Slots.Common
{
    /// <summary>
    /// The store the app was installed from: its page for rating and for updating the app.
    /// </summary>
    public interface IApplicationMarketplace
    {
        void OpenRatePage();

        void OpenUpdatePage();
    }
}
