namespace Slots.Common.Utils
{
    /// <summary>
    /// The device's clipboard.
    /// </summary>
    public interface IClipboardManager
    {
        void CopyText(string text);
    }
}
