/*
 * Platforms the device info can report; Android, the only one, is zero.
 */
namespace Slots.Common.DeviceInfo
{
    public enum PlatformType
    {
        Android
    }
}
