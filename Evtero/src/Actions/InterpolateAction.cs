using System;

namespace Evtero.Actions
{
    /// <summary>
    /// Moves a value from StartValue to EndValue over Duration and reports each step through
    /// ValueChange. The time function maps the elapsed fraction (t, 0, 1) onto the fraction handed
    /// to the interpolate function; without one the fraction is used as it is.
    /// </summary>
    public class InterpolateAction<T> : AbstractIntervalAction
    {
        public event Action<T> ValueChange;

        public T StartValue { get; set; }

        public T EndValue { get; set; }

        public Func<T, T, float, T> InterpolateFunction { get; set; }

        public Func<float, float, float, float> TimeFunction { get; set; }

        public InterpolateAction<T> WithParameters(float duration, T startValue, T endValue, Func<T, T, float, T> interpolateFunction)
        {
            Duration = duration;
            StartValue = startValue;
            EndValue = endValue;
            InterpolateFunction = interpolateFunction;
            return this;
        }

        public InterpolateAction<T> WithTimeFunction(Func<float, float, float, float> timeFunction)
        {
            TimeFunction = timeFunction;
            return this;
        }

        public InterpolateAction<T> WithInterpolateFunction(Func<T, T, float, T> interpolateFunction)
        {
            InterpolateFunction = interpolateFunction;
            return this;
        }

        /// <summary>
        /// Ending early jumps to the end value.
        /// </summary>
        public override void End()
        {
            if (!IsDone)
            {
                Apply(1);
            }
            base.End();
        }

        protected override void Update(float elapsedtime, float lastupdatetime)
        {
            // A zero or negative duration jumps straight to the end value.
            Apply(Duration > 0 ? Math.Min(1, elapsedtime / Duration) : 1);
        }

        protected virtual void OnValueChange(T value)
        {
            if (ValueChange != null)
            {
                ValueChange(value);
            }
        }

        private void Apply(float fraction)
        {
            if (InterpolateFunction == null)
            {
                return;
            }
            var t = TimeFunction != null ? TimeFunction(fraction, 0, 1) : fraction;
            OnValueChange(InterpolateFunction(StartValue, EndValue, t));
        }
    }
}
