/*
 * Plain settable data pairing an icon position with an icon id.
 */
namespace Slots.Common.Plugin.Model
{
    public class GrowingIconInfo
    {
        public int iconPosition { get; set; }
        public int iconId { get; set; }
    }
}
