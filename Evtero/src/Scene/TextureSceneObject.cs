/*
 * Draws a texture through its TextureRenderer at the model's world position, angle, scale and
 * colour, with the model's size as the box.
 */
using Evtero.Content;
using Evtero.Graphics;

namespace Evtero.Scene
{
    /// <summary>
    /// Shows a texture over its model.
    /// </summary>
    public class TextureSceneObject : SceneObject
    {
        public TextureSceneObject(Game game, IContentManager contentManager)
            : base(game, contentManager)
        {
            // Created here so Texture never reaches a null renderer.
            TextureRenderer = new TextureRenderer();
        }

        public TextureRenderer TextureRenderer { get; private set; }

        public Texture2D Texture
        {
            get { return TextureRenderer.Texture; }
            set { TextureRenderer.Texture = value; }
        }

        protected override bool DrawSelf(GameTime time, SpriteBatchManager manager)
        {
            var model = Model;
            // The model's Origin is already folded into its world transform, so Vector2D.Zero is
            // passed as origin; WorldAngle is in degrees and is converted to radians.
            return TextureRenderer.Draw(model.TransformLocalToWorld(Vector2D.Zero), Vector2D.Zero,
                model.WorldAngle * (float)System.Math.PI / 180f, model.WorldScale, model.WorldColor, model.Size, manager);
        }
    }
}
