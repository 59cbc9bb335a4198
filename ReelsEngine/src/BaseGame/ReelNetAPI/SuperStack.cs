/*
 * Icon positions with a win icon and multiplier, listed in SpinResponse.SuperStacks.
 */
using System.Collections.Generic;

namespace ReelsEngine.BaseGame.ReelNetAPI
{
    public class SuperStack
    {
        public List<int> IconPositions { get; set; }
        public int WinIcon { get; set; }
        public int Multiplier { get; set; }
    }
}
