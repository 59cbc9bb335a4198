/*
 * Device size classes: Phone is zero, Tablet one, Large two.
 */
namespace Slots.Common.DeviceInfo
{
    public enum DeviceType
    {
        Phone,
        Tablet,
        Large
    }
}
