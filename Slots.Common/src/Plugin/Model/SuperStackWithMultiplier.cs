/*
 * A settable ISuperStack with an added multiplier, as listed in SpinResult.superStacks.
 */
using System.Collections.Generic;

namespace Slots.Common.Plugin.Model
{
    public class SuperStackWithMultiplier : ISuperStack
    {
        public List<int> positions { get; set; }
        public int leadIconId { get; set; }
        public int multiplier { get; set; }
    }
}
