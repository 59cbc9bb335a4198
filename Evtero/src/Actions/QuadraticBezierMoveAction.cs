using System;
using Evtero.Scene;

namespace Evtero.Actions
{
    /// <summary>
    /// Moves a scene object in its parent space along the quadratic Bezier curve from p0 to p2
    /// with the control point p1, over the duration.
    /// </summary>
    public class QuadraticBezierMoveAction : AbstractIntervalAction
    {
        private readonly SceneObject _sceneObject;
        private readonly Vector2D _p0;
        private readonly Vector2D _p1;
        private readonly Vector2D _p2;

        public QuadraticBezierMoveAction(SceneObject sceneObject, float duration, Vector2D p0, Vector2D p1, Vector2D p2)
        {
            _sceneObject = sceneObject;
            Duration = duration;
            _p0 = p0;
            _p1 = p1;
            _p2 = p2;
        }

        /// <summary>
        /// Ending early puts the object at the end point.
        /// </summary>
        public override void End()
        {
            if (!IsDone)
            {
                MoveTo(1);
            }
            base.End();
        }

        protected override void Update(float elapsedtime, float lastupdatetime)
        {
            MoveTo(Duration > 0 ? Math.Min(1, elapsedtime / Duration) : 1);
        }

        private void MoveTo(float t)
        {
            float u = 1 - t;
            _sceneObject.Model.Position = new Vector2D(
                u * u * _p0.X + 2 * u * t * _p1.X + t * t * _p2.X,
                u * u * _p0.Y + 2 * u * t * _p1.Y + t * t * _p2.Y);
        }
    }
}
