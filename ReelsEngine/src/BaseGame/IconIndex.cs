/*
 * Identifies an icon by reel, line and drawable index, with value equality so equal positions
 * match in hashed collections; IsAnimated is carried along but ignored when comparing or hashing.
 */
namespace ReelsEngine.BaseGame
{
    public class IconIndex
    {
        public int Line;

        public int Reel;

        /// <summary>
        /// Drawable index
        /// </summary>
        public int DrawableIndex;
        
        /// <summary>
        /// If true, animation will be executed
        /// </summary>
        public bool IsAnimated;
        /// <summary>
        /// IsAnimated is left out, so two indices differing only in that flag are equal.
        /// </summary>
        protected bool Equals(IconIndex other)
        {
            return Line == other.Line && Reel == other.Reel && DrawableIndex == other.DrawableIndex;
        }

        public override int GetHashCode()
        {
            // Mixes the same three fields Equals compares, keeping equal instances on equal
            // hashes.
            return (Line * 397 ^ Reel) * 397 ^ DrawableIndex;
        }

        /// <summary>
        /// Takes reel before line, the reverse of field order.
        /// </summary>
        public IconIndex(int reel, int line, int drawIndex, bool isAnimated = true)
        {
            Reel = reel;
            Line = line;
            DrawableIndex = drawIndex;
            IsAnimated = isAnimated;
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj))
            {
                return false;
            }
            if (ReferenceEquals(this, obj))
            {
                return true;
            }
            // Exact runtime type match, so a subclass instance never equals a base instance.
            if (obj.GetType() != GetType())
            {
                return false;
            }
            return Equals((IconIndex) obj);
        }
    }
}
