/*
 * Moves a Vector2D value from a start to an end over a set duration. Callers configure it fluently
 * with WithParameters and WithTimeFunction, then call Step with each time delta and read Value and
 * IsDone. Each Step turns elapsed time into a fraction and passes it through the time function and
 * then the interpolation function. Equality and hashing compare the stored parameters and the
 * runtime types of both delegates.
 */
using System;
using Evtero;

namespace ReelsEngine.Components
{
    public class VelocityInterpolation : IEquatable<VelocityInterpolation>
    {
        private Func<float, float, float, float> timeFunction;
        private Func<Vector2D, Vector2D, float, Vector2D> interpolationFunction;
        private Vector2D startValue;
        private Vector2D endValue;
        private Vector2D curValue;
        private float duration;
        private float elapsedTime;

        public VelocityInterpolation()
        {
            // Value stays zero until the first Step runs with an interpolation function set.
            curValue = Vector2D.Zero;
        }

        public VelocityInterpolation WithParameters(float duration, Vector2D start, Vector2D end, Func<Vector2D, Vector2D, float, Vector2D> intFunc)
        {
            this.duration = duration;
            this.startValue = start;
            this.endValue = end;
            this.interpolationFunction = intFunc;
            return this;
        }

        public VelocityInterpolation WithTimeFunction(Func<float, float, float, float> func)
        {
            this.timeFunction = func;
            return this;
        }

        public Vector2D Value
        {
            get { return curValue; }
        }

        public void Step(float time)
        {
            float newElapsed = elapsedTime + time;
            // Update gets the new total before the field is stored; its parameter shadows the
            // elapsedTime field.
            Update(newElapsed);
            elapsedTime = newElapsed;
        }

        public bool IsDone
        {
            // A negative duration is never reported as done.
            get { return duration >= 0.0f && elapsedTime >= duration; }
        }

        protected void Update(float elapsedTime)
        {
            if (interpolationFunction != null)
            {
                // A zero or negative duration skips the division and jumps straight to the end
                // fraction 1.
                float k = 1.0f;
                if (duration > 0.0f)
                {
                    // Example: duration 2 and elapsed 3 give min(1, 1.5) = 1, so overshoot clamps
                    // to the end value.
                    k = Math.Min(1.0f, elapsedTime / duration);
                }
                // Invoking a null timeFunction throws here, so WithTimeFunction is needed before
                // Step once parameters are set.
                curValue = interpolationFunction(startValue, endValue, timeFunction(k, 0.0f, 1.0f));
            }
        }

        public bool Equals(VelocityInterpolation obj)
        {
            // Delegates are compared only by runtime type, not by target; elapsed time and the
            // current value are ignored.
            return obj != null && 
                this.duration == obj.duration &&
                this.startValue.Equals(obj.startValue) &&
                this.endValue.Equals(obj.endValue) &&
                this.interpolationFunction.GetType() == obj.interpolationFunction.GetType() &&
                this.timeFunction.GetType() == obj.timeFunction.GetType();
        }

        public override bool Equals(object obj)
        {
            return this.Equals(obj as VelocityInterpolation);
        }

        public override int GetHashCode()
        {
            // Scales each component to an integer, shifts them into one int, then mixes in both
            // delegate types.
            return (((int)(startValue.X * 1e6f) << 26) | 
                ((int)(startValue.Y * 1e6f) << 20) | 
                ((int)(endValue.X * 1e6f) << 14) | 
                ((int)(endValue.Y * 1e6f) << 8) |
                (int)(duration * 1e8f)) ^
                this.interpolationFunction.GetType().GetHashCode() ^
                this.timeFunction.GetType().GetHashCode();
        }
    }
}
