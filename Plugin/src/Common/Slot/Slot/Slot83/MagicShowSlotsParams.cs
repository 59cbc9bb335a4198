/*
 * Sets this slot's wild icons to ids 2, 3 and 15, each given a second value of 1.
 */
using System.Collections.Generic;
using ReelsEngine;

namespace Plugin.Common.Slot.Slot.Slot83
{
  internal class MagicShowSlotsParams : DefaultGraphicsSlotParams
  {
    public MagicShowSlotsParams()
    {
      WildIcons = new List<IconDescr>
      {
        new IconDescr(2, 1),
        new IconDescr(3, 1),
        new IconDescr(15, 1)
      };
    }
  }
}
