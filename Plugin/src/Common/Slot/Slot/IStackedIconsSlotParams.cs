/*
 * Exposes the icon descriptions that the slot parameters mark as stacked.
 */
using System.Collections.Generic;
using ReelsEngine;

namespace Plugin.Common.Slot.Slot
{
    interface IStackedIconsSlotParams
    {
        List<IconDescr> StackedIcons { get; } 
    }
}
