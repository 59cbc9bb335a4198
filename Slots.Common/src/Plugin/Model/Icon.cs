/*
 * Plain data for one icon: its position, value and type, all ints.
 */
namespace Slots.Common.Plugin.Model
{
    public class Icon
    {
        public int position { get; set; }
        public int value { get; set; }
        public int type { get; set; }
    }
}
