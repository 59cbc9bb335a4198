/*
 * Describes an icon by model index and cell length; a length above 1 makes the icon long.
 */
namespace ReelsEngine
{
    public class IconDescr
    {
        public IconDescr(int iconIndex, int length = 1)
        {
            IconIndex = iconIndex;
            Length = length;
        }

        public bool IsLong => Length > 1;

        public int IconIndex { get; set; }
        public int Length { get; set; }
    }
}
