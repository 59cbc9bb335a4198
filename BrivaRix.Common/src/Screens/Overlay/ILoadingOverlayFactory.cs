namespace BrivaRix.Common.Screens.Overlay
{
    /// <summary>
    /// Makes loaded waiting overlays for screens to place themselves; the caller owns the result.
    /// </summary>
    public interface ILoadingOverlayFactory
    {
        LoadingOverlay Create(OverlayPriority priority);
    }
}
