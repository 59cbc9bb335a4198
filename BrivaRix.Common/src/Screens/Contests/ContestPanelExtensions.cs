namespace BrivaRix.Common.Screens.Contests
{
    /// <summary>
    /// The panel has its own Dispose without being IDisposable; its owner disposes it as it does
    /// its other parts.
    /// </summary>
    public static class ContestPanelExtensions
    {
        public static void DisposeIfNotNull(this ContestPanel panel)
        {
            if (panel != null)
            {
                panel.Dispose();
            }
        }
    }
}
