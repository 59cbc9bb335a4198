using Evtero.Content;
using Evtero.Graphics;

namespace Evtero.Scene
{
    /// <summary>
    /// Draws only the children that overlap its own box, as long lists and scrolled content need.
    /// </summary>
    public class CullingSceneObject : SceneObject
    {
        public CullingSceneObject(Game game, IContentManager contentManager)
            : base(game, contentManager)
        {
        }

        public override void Draw(GameTime time, SpriteBatchManager manager)
        {
            if (Hidden)
            {
                return;
            }
            Model.EnsureWorld();
            IsInterruptBatch = DrawSelf(time, manager);
            var box = CullingBox();
            foreach (var drawable in components.Drawable)
            {
                var child = drawable as SceneObject;
                if (child == null || !child.Visible || child.Hidden)
                {
                    continue;
                }
                var childBox = WorldBox(child);
                if (childBox.X < box.X + box.Width && box.X < childBox.X + childBox.Width &&
                    childBox.Y < box.Y + box.Height && box.Y < childBox.Y + childBox.Height)
                {
                    child.Draw(time, manager);
                }
            }
        }

        /// <summary>
        /// The world box outside which children are not drawn: the object's own.
        /// </summary>
        protected virtual RectangleF CullingBox()
        {
            return WorldBox(Model);
        }

        private static RectangleF WorldBox(SceneObject sceneObject)
        {
            return WorldBox(sceneObject.Model);
        }

        /// <summary>
        /// The axis-aligned world box of a model's size.
        /// </summary>
        protected static RectangleF WorldBox(SceneObjectModel model)
        {
            var a = model.TransformLocalToWorld(Vector2D.Zero);
            var b = model.TransformLocalToWorld(new Vector2D(model.Size.Width, model.Size.Height));
            return new RectangleF(System.Math.Min(a.X, b.X), System.Math.Min(a.Y, b.Y),
                System.Math.Abs(b.X - a.X), System.Math.Abs(b.Y - a.Y));
        }
    }
}
