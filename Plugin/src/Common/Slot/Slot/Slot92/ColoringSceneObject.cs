/*
 * Scene object that fills its own rectangle with a solid Color, using non-premultiplied alpha
 * blending. The constructor truncates width and height to whole pixels. DrawSelf draws at the
 * model's world position, pushing a copy of the current states before drawing and popping it
 * after, so the state stack ends as it started.
 */
using Evtero;
using Evtero.Graphics;
using Evtero.Scene;


namespace Plugin.Common.Slot.Slot.Slot92
{
    public class ColoringSceneObject : SceneObject
    {
        public Color Color;

        public ColoringSceneObject(Game game, Color color, RectangleF rectangle) : base(game, null)
        {
            model.Size = new Size((int)rectangle.Width, (int)rectangle.Height);
            model.Position = new Vector2D(rectangle.X, rectangle.Y);
            Color = color;
            BlendState = game.RenderSupport.BlendStatesManager.NonPremultAlphaBlend;
        }

        protected override bool DrawSelf(GameTime time, SpriteBatchManager manager)
        {
            var worldPosition = model.WorldPosition;
            var states = manager.PeekStates();
            manager.PushStates(states);
            manager.Draw(null, new RectangleF(worldPosition.X, worldPosition.Y, model.Size.Width, model.Size.Height), Rectangle.Empty, Color);
            manager.PopStates();
            return true;
        }
    }
}
