namespace Slots.Common.GoogleAdWords
{
    /// <summary>
    /// AdWords conversion tracking: installs and purchases.
    /// </summary>
    public interface IGoogleAdWords
    {
        void Initialize();

        void ReportInstall();

        void ReportPurchase(double cost);
    }
}
