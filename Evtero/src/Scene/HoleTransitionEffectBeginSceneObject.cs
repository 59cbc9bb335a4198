using Evtero.Content;
using Evtero.Graphics;

namespace Evtero.Scene
{
    /// <summary>
    /// Opens a round hole (radius R, centred on the model's position) for a transition: it marks
    /// the disc in the stencil, so what is drawn after it, up to the matching
    /// HoleTransitionEffectEndSceneObject, shows only inside the hole.
    /// </summary>
    public class HoleTransitionEffectBeginSceneObject : SceneObject
    {
        private const int Segments = 48;

        private readonly VertexPosition2DColorTexture[] _vertices = new VertexPosition2DColorTexture[Segments * 4];

        public HoleTransitionEffectBeginSceneObject(Game game, IContentManager contentManager)
            : base(game, contentManager)
        {
        }

        public float R { get; set; }

        protected override bool DrawSelf(GameTime time, SpriteBatchManager manager)
        {
            var stencils = manager.RenderSupport.StencilStatesManager;
            var blends = manager.RenderSupport.BlendStatesManager;
            manager.PushStates(null, blends.AlphaBlend, null, null, stencils.AlwaysReplaceRefOne);
            var center = Model.WorldPosition;
            // The disc as a fan of triangles, each a quad with its last corner on the centre.
            for (int i = 0; i < Segments; i++)
            {
                double a0 = 2 * System.Math.PI * i / Segments;
                double a1 = 2 * System.Math.PI * (i + 1) / Segments;
                _vertices[i * 4].Position = center;
                _vertices[i * 4 + 1].Position = center + new Vector2D((float)System.Math.Cos(a0) * R, (float)System.Math.Sin(a0) * R);
                _vertices[i * 4 + 2].Position = center + new Vector2D((float)System.Math.Cos(a1) * R, (float)System.Math.Sin(a1) * R);
                _vertices[i * 4 + 3].Position = center;
                for (int k = 0; k < 4; k++)
                {
                    _vertices[i * 4 + k].Color = Color.Transparent;
                }
            }
            manager.Draw(null, _vertices, _vertices.Length);
            manager.PopStates();
            // Until the end object pops it, drawing passes only where the disc was marked.
            manager.PushStates(null, blends.AlphaBlend, null, null, stencils.NotEqualKeepRefOne);
            return true;
        }
    }
}
