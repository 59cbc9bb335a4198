/*
 * Bit flags for the gift actions that are allowed; CanCollectAndGiftBack is 3, both bits set.
 */
using System;

namespace BrivaRix.Common.Stages.Lobby.Gift
{
    [Flags]
    public enum GiftState
    {
        None = 0,
        CanCollect = 1,
        CanGiftBack = 2,
        CanCollectAndGiftBack = CanCollect | CanGiftBack
    }
}
