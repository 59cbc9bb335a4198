namespace Slots.Common.Machines
{
    /// <summary>
    /// Tells the player when a machine can't be downloaded.
    /// </summary>
    public interface IMachinesDownloadMessageBoxService
    {
        void ShowNoInternetConnection();
    }
}
