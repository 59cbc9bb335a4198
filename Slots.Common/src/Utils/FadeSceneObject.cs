/*
 * Draws one black rectangle through the sprite batch with a null texture, taking its alpha from
 * the clamped Fade times the object's world alpha. The rectangle is the model's box mapped to
 * world space, or the device's whole coordinate system when the box size is empty and a graphics
 * device is available.
 */
using Evtero;
using Evtero.Content;
using Evtero.Graphics;
using Evtero.Scene;

namespace Slots.Common.Utils
{
    /// <summary>
    /// A black veil of the given opacity (Fade, 0 to 1) over its box, or over the whole screen
    /// while the box is empty.
    /// </summary>
    public class FadeSceneObject : SceneObject
    {
        public FadeSceneObject(Game game, IContentManager contentManager)
            : this(game, contentManager, 0.5f)
        {
        }

        public FadeSceneObject(Game game, IContentManager contentManager, float fade)
            : base(game, contentManager)
        {
            Fade = fade;
        }

        public float Fade { get; set; }

        protected override bool DrawSelf(GameTime time, SpriteBatchManager manager)
        {
            // Clamping example: a Fade of 1.5 becomes 1, and a Fade of -0.2 becomes 0, which draws
            // nothing.
            float fade = System.Math.Max(0f, System.Math.Min(1f, Fade));
            if (fade <= 0)
            {
                // Returning false reports that nothing was drawn this frame.
                return false;
            }
            RectangleF area;
            if (Model.Size.IsEmpty && Game != null && Game.GraphicsDevice != null)
            {
                var screen = Game.GraphicsDevice.CoordinateSystem;
                area = new RectangleF(screen.X, screen.Y, screen.Width, screen.Height);
            }
            else
            {
                // The box starts at the model's local origin in world space and is scaled by the
                // world scale; only position and scale are used.
                var position = Model.TransformLocalToWorld(Vector2D.Zero);
                var scale = Model.WorldScale;
                area = new RectangleF(position.X, position.Y, Model.Size.Width * scale.X, Model.Size.Height * scale.Y);
            }
            var color = Color.Black;
            // Example: a fade of 0.5 with a world alpha of 255 gives 127.5, which the byte cast
            // truncates to an A of 127.
            color.A = (byte)(fade * Model.WorldColor.A);
            manager.Draw(null, area, Rectangle.Empty, color);
            return true;
        }
    }
}
