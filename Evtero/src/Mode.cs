namespace Evtero
{
    /// <summary>
    /// Where a component manager puts a component in its stack. Modal also stops event delivery
    /// below it. The values after AlwaysBottom are placed like Normal.
    /// </summary>
    public enum Mode
    {
        Normal,
        Modal,
        AlwaysTop,
        AlwaysTopAbsolute,
        AlwaysBottom,
        Both,
        Block,
        Draw,
        Silent,
        Updatable,
    }
}
