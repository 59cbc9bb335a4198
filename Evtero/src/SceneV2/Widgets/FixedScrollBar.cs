using Evtero.Graphics;
using Evtero.MVC;
using Evtero.Scene;

namespace Evtero.SceneV2.Widgets
{
    /// <summary>
    /// A scroll bar thumb of fixed size, drawn with a sprite frame, that its owner slides along
    /// the track (Track long) as the content scrolls.
    /// </summary>
    public class FixedScrollBar : SceneObject
    {
        private readonly Sprite _sprite;
        private readonly Direction _direction;

        public FixedScrollBar(Game game, SpriteFrameSheet sheet, ISprite sprite, Direction direction)
            : base(game, null)
        {
            _sprite = new Sprite { SpriteFrameSheet = sheet, Frame = sprite != null ? sprite.Frame : 0 };
            _direction = direction;
        }

        /// <summary>
        /// Moves the thumb to the given place (0 to 1) of a track of the given length.
        /// </summary>
        public void SetPosition(float fraction, float track)
        {
            fraction = System.Math.Max(0f, System.Math.Min(1f, fraction));
            var position = Model.Position;
            if (_direction == Direction.Vertical)
            {
                position.Y = fraction * (track - Model.Size.Height);
            }
            else
            {
                position.X = fraction * (track - Model.Size.Width);
            }
            Model.Position = position;
        }

        protected override bool DrawSelf(GameTime time, SpriteBatchManager manager)
        {
            var model = Model;
            return _sprite.Draw(model.TransformLocalToWorld(Vector2D.Zero), Vector2D.Zero,
                model.WorldAngle * (float)System.Math.PI / 180f, model.WorldScale, model.WorldColor, model.Size, manager);
        }
    }
}
