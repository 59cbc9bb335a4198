/*
 * A reel position paired with the icon id found there, as SpinResult lists them in
 * previousCollapsedIcons.
 */
namespace Slots.Common.Plugin.Model
{
    public class CollapsedIcon
    {
        public int positionOnReel { get; set; }
        public int iconId { get; set; }
    }
}
