namespace Evtero.SceneV2.Widgets
{
    /// <summary>
    /// How a scrolled view answers a drag: it is told the touch-down, each move (with the
    /// distance and milliseconds since the last) and the release, and keeps the content offset.
    /// </summary>
    public abstract class ScrollBehavior
    {
        /// <summary>
        /// How far the content is scrolled (positive: moved up / left).
        /// </summary>
        public Vector2D Offset { get; protected set; }

        public abstract void Down(Vector2D position);

        public abstract void Move(Vector2D position, float dx, float dy, float dt, bool animated);

        public abstract void Up(Vector2D position, float dx, float dy, float dt);

        /// <summary>
        /// The size of the view and of the content it scrolls over.
        /// </summary>
        public abstract void SetParams(Size scrollSize, Size contentSize);
    }
}
