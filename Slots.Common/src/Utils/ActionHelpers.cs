using System.Threading.Tasks;
using Evtero;
using Evtero.Actions;
using Evtero.Scene;

namespace Slots.Common.Utils
{
    /// <summary>
    /// Moves scene objects on their own frame pulses; each task ends when the move is done.
    /// </summary>
    public static class ActionHelpers
    {
        /// <summary>
        /// A straight move to a position in the object's parent space.
        /// </summary>
        public static Task MoveAsync(this SceneObject sceneObject, Vector2D endPosition, float duration)
        {
            var move = new MoveToPosition(sceneObject, endPosition);
            move.WithInterpolateFunction(Vector2D.LinearInterpolation);
            move.Duration = duration;
            return RunAsync(sceneObject, move);
        }

        /// <summary>
        /// A straight move to where another object stands.
        /// </summary>
        public static Task MoveAsync(this SceneObject sceneObject, SceneObject target, float duration)
        {
            var move = new MoveToObject(sceneObject, target);
            move.WithInterpolateFunction(Vector2D.LinearInterpolation);
            move.Duration = duration;
            return RunAsync(sceneObject, move);
        }

        /// <summary>
        /// A move along the quadratic Bezier curve from start to end with the control point.
        /// </summary>
        public static Task QuadraticBezierMoveAsync(this SceneObject sceneObject, float duration, Vector2D start, Vector2D control, Vector2D end)
        {
            return RunAsync(sceneObject, new QuadraticBezierMoveAction(sceneObject, duration, start, control, end));
        }

        /// <summary>
        /// Moves the object to the target's position over the duration, then calls done (if any).
        /// </summary>
        public static void Move(SceneObject sceneObject, SceneObject target, float duration, System.Action done)
        {
            var move = new MoveToObject(sceneObject, target);
            move.WithInterpolateFunction(Vector2D.LinearInterpolation);
            move.Duration = duration;
            if (done != null)
            {
                move.Done += done;
            }
            new ActionActivator(sceneObject.FramePulse, move).Start();
        }

        private static Task RunAsync(SceneObject sceneObject, AbstractIntervalAction action)
        {
            var completion = new TaskCompletionSource<bool>();
            action.Done += () => completion.TrySetResult(true);
            new ActionActivator(sceneObject.FramePulse, action).Start();
            return completion.Task;
        }
    }
}
