namespace Evtero.Actions
{
    /// <summary>
    /// Runs an offset from zero to the given delta over the duration; ValueChange reports the
    /// offset reached so far.
    /// </summary>
    public class MoveBy : InterpolateAction<Vector2D>
    {
        public MoveBy(float duration, Vector2D delta)
        {
            WithParameters(duration, Vector2D.Zero, delta, Vector2D.LinearInterpolation);
        }
    }
}
