/*
 * Float rectangle held as plain position and size fields, with no equality or containment helpers.
 */
namespace Evtero
{
    public struct RectangleF
    {
        public float X;
        public float Y;
        public float Width;
        public float Height;

        public RectangleF(float x, float y, float width, float height)
        {
            X = x;
            Y = y;
            Width = width;
            Height = height;
        }
    }
}
