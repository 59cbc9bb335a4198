/*
 * Update puts the value on the step where elapsed time reaches Duration, and the base Finished
 * check completes the action in that same step: with Duration 500 and steps of 300 it puts at 600.
 */
using System;

namespace Evtero.Actions
{
    /// <summary>
    /// Puts StartValue once, through ValueChange, when its Duration has passed, or when it is
    /// ended before that.
    /// </summary>
    public class DiscreteAction<T> : AbstractIntervalAction
    {
        /// <summary>
        /// Guards against a second report when End follows the put, or when a negative Duration
        /// keeps the action stepping after its first put.
        /// </summary>
        private bool _put;

        public event Action<T> ValueChange;

        public T StartValue { get; set; }

        public DiscreteAction<T> WithParameters(float delay, T value)
        {
            Duration = delay;
            StartValue = value;
            return this;
        }

        public override void Begin()
        {
            // Cleared so that a restarted action can put again.
            _put = false;
            base.Begin();
        }

        public override void End()
        {
            if (!IsDone)
            {
                Put();
            }
            base.End();
        }

        protected override void Update(float elapsedtime, float lastupdatetime)
        {
            if (elapsedtime >= Duration)
            {
                Put();
            }
        }

        private void Put()
        {
            if (!_put)
            {
                _put = true;
                if (ValueChange != null)
                {
                    ValueChange(StartValue);
                }
            }
        }
    }
}
