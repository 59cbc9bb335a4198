using System;

namespace Evtero.Scene
{
    /// <summary>
    /// A value between a minimum and a maximum, as progress bars and sliders show it. The value is
    /// kept inside the range.
    /// </summary>
    public class Numeric
    {
        private float _min;
        private float _max = 1;
        private float _value;

        public event Action<Numeric> Changed;

        public float Min
        {
            get { return _min; }
            set { SetValues(value, _value, _max); }
        }

        public float Max
        {
            get { return _max; }
            set { SetValues(_min, _value, value); }
        }

        public float Value
        {
            get { return _value; }
            set { SetValues(_min, value, _max); }
        }

        /// <summary>
        /// Where the value stands in the range, from 0 to 1 (0 for an empty range).
        /// </summary>
        public float Fraction
        {
            get { return _max > _min ? (_value - _min) / (_max - _min) : 0; }
        }

        public void SetValues(float min, float value, float max)
        {
            _min = min;
            _max = max;
            _value = System.Math.Max(min, System.Math.Min(max, value));
            var handler = Changed;
            if (handler != null)
            {
                handler(this);
            }
        }
    }
}
