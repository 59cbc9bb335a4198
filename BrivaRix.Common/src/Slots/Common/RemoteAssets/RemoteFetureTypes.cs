/*
 * Enumerates three remote asset feature kinds; package is zero, the default.
 */
namespace Slots.Common.RemoteAssets
{
    public enum RemoteFetureTypes
    {
        package,
        jackpot,
        deposit_box,
    }
}
