namespace BrivaRix.Common.Screens.Overlay
{
    /// <summary>
    /// What an overlay is for; Animation is a waiting animation placed inside a screen.
    /// </summary>
    public enum OverlayPriority
    {
        Animation
    }
}
