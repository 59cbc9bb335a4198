namespace Evtero.Android
{
    /// <summary>
    /// The activity's window; the game always fills the screen.
    /// </summary>
    public class AndroidWindow : IWindow
    {
        public AndroidWindow()
        {
            Fullscreen = true;
        }

        public bool Fullscreen { get; set; }
    }
}
