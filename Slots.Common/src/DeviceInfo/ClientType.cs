/*
 * Four client kinds, numbered zero to three in declared order.
 */
namespace Slots.Common.DeviceInfo
{
    public enum ClientType
    {
        LantavexDroid,
        LantavexDroidAmazon,
        Google,
        GooglePlus
    }
}
