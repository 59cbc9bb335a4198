/*
 * Friends picker outcomes; Close is zero, the default value.
 */
namespace BrivaRix.Common.Screens.Popups.Friends
{
    public enum FriendsPickerResult
    {
        Close,
        Selected
    }
}
