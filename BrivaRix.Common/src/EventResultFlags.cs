/*
 * Bit flags for what handling an event produced; values combine with bitwise OR.
 */
using System;

namespace BrivaRix.Common
{
    [Flags]
    public enum EventResultFlags
    {
        None = 0,

        PerosonalOfferDisplayed = 0x01,
        AccountRestorationReminderDisplayed = 0x02,
        GoldenRoomRequested = 0x04
    }
}
