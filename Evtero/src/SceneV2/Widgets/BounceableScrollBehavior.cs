namespace Evtero.SceneV2.Widgets
{
    /// <summary>
    /// Scrolling that follows the finger, keeps the release speed and slows down, and springs
    /// back inside the content when pulled past an end (where it moves at half the finger's
    /// speed). It moves on the given frame pulse.
    /// </summary>
    public class BounceableScrollBehavior : ScrollBehavior
    {
        // Speed lost per second, as a fraction.
        private const float Friction = 3f;
        // How fast an overshoot is pulled back, per second.
        private const float Spring = 10f;
        private const float MinSpeed = 1f;

        private Vector2D _max;
        private Vector2D _speed;
        private bool _dragging;

        public BounceableScrollBehavior(IFramePulse framePulse)
        {
            if (framePulse != null)
            {
                framePulse.FramePulsate += Step;
            }
        }

        public override void Down(Vector2D position)
        {
            _dragging = true;
            _speed = Vector2D.Zero;
        }

        public override void Move(Vector2D position, float dx, float dy, float dt, bool animated)
        {
            var offset = Offset;
            offset.X = Follow(offset.X, -dx, _max.X);
            offset.Y = Follow(offset.Y, -dy, _max.Y);
            Offset = offset;
        }

        public override void Up(Vector2D position, float dx, float dy, float dt)
        {
            _dragging = false;
            // The speed of the last move carries on (points per second).
            _speed = dt > 0 ? new Vector2D(_max.X > 0 ? -dx * 1000f / dt : 0, _max.Y > 0 ? -dy * 1000f / dt : 0) : Vector2D.Zero;
        }

        public override void SetParams(Size scrollSize, Size contentSize)
        {
            _max = new Vector2D(System.Math.Max(0, contentSize.Width - scrollSize.Width),
                System.Math.Max(0, contentSize.Height - scrollSize.Height));
        }

        private static float Follow(float offset, float delta, float max)
        {
            if (max <= 0 && offset == 0)
            {
                return 0;
            }
            return offset + (offset < 0 || offset > max ? delta * 0.5f : delta);
        }

        /// <summary>
        /// One frame of elapsed milliseconds.
        /// </summary>
        public void Step(float elapsedMilliseconds)
        {
            float dt = elapsedMilliseconds / 1000f;
            if (_dragging || dt <= 0)
            {
                return;
            }
            var offset = Offset;
            offset.X = Glide(offset.X, ref _speed.X, _max.X, dt);
            offset.Y = Glide(offset.Y, ref _speed.Y, _max.Y, dt);
            Offset = offset;
        }

        private static float Glide(float offset, ref float speed, float max, float dt)
        {
            offset += speed * dt;
            speed -= speed * System.Math.Min(1f, Friction * dt);
            if (System.Math.Abs(speed) < MinSpeed)
            {
                speed = 0;
            }
            float bound = offset < 0 ? 0 : (offset > max ? max : offset);
            if (bound != offset)
            {
                speed = 0;
                offset += (bound - offset) * System.Math.Min(1f, Spring * dt);
                if (System.Math.Abs(bound - offset) < 0.5f)
                {
                    offset = bound;
                }
            }
            return offset;
        }
    }
}
