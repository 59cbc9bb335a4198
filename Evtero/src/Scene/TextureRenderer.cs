using Evtero.Graphics;

namespace Evtero.Scene
{
    /// <summary>
    /// Draws a texture (its SourceFrame part, or all of it when that is empty) as a quad. With
    /// DimensionSource Texture, Video or VideoPlayer, or an empty size, the quad takes the size of
    /// the source; otherwise the size given to Draw.
    /// </summary>
    public class TextureRenderer
    {
        public TextureRenderer()
        {
            DimensionSource = DimensionSource.Model;
        }

        public Texture2D Texture { get; set; }

        public Rectangle SourceFrame { get; set; }

        public DimensionSource DimensionSource { get; set; }

        /// <summary>
        /// The size the quad gets for a box of the given size.
        /// </summary>
        public Size DrawSize(Size size)
        {
            var source = Source();
            if (size.IsEmpty || DimensionSource == DimensionSource.Texture || DimensionSource == DimensionSource.Video ||
                DimensionSource == DimensionSource.VideoPlayer)
            {
                return source.Size;
            }
            return size;
        }

        /// <summary>
        /// False when there is nothing to draw.
        /// </summary>
        public bool Draw(Vector2D position, Vector2D origin, float angle, Vector2D scale, Color color, Size size, SpriteBatchManager batch)
        {
            if (Texture == null)
            {
                return false;
            }
            var source = Source();
            var dimension = DrawSize(size);
            Matrix2D transform = Matrix2D.CreateRotation(angle);
            Matrix2D.Scale(ref transform, scale.X, scale.Y);
            batch.Draw(Texture, new RectangleF(position.X, position.Y, dimension.Width, dimension.Height), source, origin, transform, color);
            return true;
        }

        private Rectangle Source()
        {
            return SourceFrame.IsEmpty ? new Rectangle(0, 0, Texture.Width, Texture.Height) : SourceFrame;
        }
    }
}
