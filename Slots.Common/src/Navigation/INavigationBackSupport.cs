namespace Slots.Common.Navigation
{
    /// <summary>
    /// A view that can take the device's back press.
    /// </summary>
    public interface INavigationBackSupport
    {
        /// <summary>
        /// True when the view handled the press.
        /// </summary>
        bool OnNavigateBack();
    }
}
