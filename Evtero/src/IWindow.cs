namespace Evtero
{
    /// <summary>
    /// The window the game is shown in.
    /// </summary>
    public interface IWindow
    {
        bool Fullscreen { get; set; }
    }
}
