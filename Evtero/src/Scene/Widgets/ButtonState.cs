namespace Evtero.Scene.Widgets
{
    /// <summary>
    /// The looks of a button, in the order of its layers.
    /// </summary>
    public enum ButtonState
    {
        Normal,
        Disabled,
        Highlighted,
        Pressed
    }
}
