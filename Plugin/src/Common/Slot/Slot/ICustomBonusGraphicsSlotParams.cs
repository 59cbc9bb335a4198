/*
 * Exposes a list of bonus icon identifiers through slot graphics parameters.
 */
using System.Collections.Generic;

namespace Plugin.Common.Slot.Slot
{
    internal interface ICustomBonusGraphicsSlotParams
    {
        List<int> BonusIcons { get; }
    }
}
