namespace ReelsEngine
{
    /// <summary>
    /// An icon drawn over several cells (Height rows by Width reels).
    /// </summary>
    public class Symbol
    {
        public Symbol(int index, int height, int width)
        {
            Index = index;
            Height = height;
            Width = width;
        }

        public int Index { get; private set; }

        public int Height { get; private set; }

        public int Width { get; private set; }

        /// <summary>
        /// The key the icon models store the symbol under; it never equals a plain icon index.
        /// </summary>
        public int ComplexIndex
        {
            get { return GetComplexIndex(Index, Height, Width); }
        }

        public static int GetComplexIndex(int index, int height, int width)
        {
            return index * 10000 + height * 100 + width;
        }
    }
}
