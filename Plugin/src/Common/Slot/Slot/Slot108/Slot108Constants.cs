/*
 * Symbol ids for slot 108: scatter, small and big burning wilds, x1 to x3 wilds with their
 * animated-wild and animated-scatter variants, and small and big exploding wilds.
 */
namespace Plugin.Common.Slot.Slot.Slot108
{
    internal class Slot108Constants
    {
        public const int SCATTER_ID = 11;
        public const int SMALL_BURNING_WILD_ID = 12;
        public const int BIG_BURNING_WILD_ID = 13;
        /// <summary>
        /// X1 wild is id 0. The substitute manager's range check for ids above it relies on this
        /// value.
        /// </summary>
        public const int X1_WILD_ID = 0;
        public const int X2_WILD_ID = 14;
        public const int X3_WILD_ID = 15;
        public const int X1_WILD_ID_ANIMATED_WILD = 16;
        public const int X2_WILD_ID_ANIMATED_WILD = 17;
        public const int X3_WILD_ID_ANIMATED_WILD = 18;
        public const int X1_WILD_ID_ANIMATED_SCATTER = 19;
        public const int X2_WILD_ID_ANIMATED_SCATTER = 20;
        public const int X3_WILD_ID_ANIMATED_SCATTER = 21;
        public const int SMALL_EXPLODING_WILD_ID = 22;
        public const int BIG_EXPLODING_WILD_ID = 23;
    }
}
