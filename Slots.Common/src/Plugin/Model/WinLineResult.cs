/*
 * One winning line of a spin: its line id, the icons on it, its win amount, its scatter, bonus and
 * wild flags, and a stacked multiplier.
 */
using System.Collections.Generic;

namespace Slots.Common.Plugin.Model
{
    public class WinLineResult
    {
        public int lineId { get; set; }
        public List<int> icons { get; set; }
        public long winAmount { get; set; }
        public bool scatter { get; set; }
        public bool bonus { get; set; }
        public bool wild { get; set; }
        public int stackedMultiplier { get; set; }
    }
}
