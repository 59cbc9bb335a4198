using System;
using System.Collections.Generic;

namespace Slots.Common.Utils
{
    /// <summary>
    /// Smooths a stream of values (frame times): each added value, capped at the maximum, gives
    /// the median of the last values up to the window size.
    /// </summary>
    public class MedianFilter
    {
        private readonly int _size;
        private readonly float _maxValue;
        private readonly Queue<float> _window;

        public MedianFilter(int size, float maxValue)
        {
            _size = size;
            _maxValue = maxValue;
            _window = new Queue<float>(size);
        }

        public void AddValue(float value, out float median)
        {
            _window.Enqueue(Math.Min(value, _maxValue));
            if (_window.Count > _size)
            {
                _window.Dequeue();
            }
            var sorted = new List<float>(_window);
            sorted.Sort();
            int middle = sorted.Count / 2;
            median = sorted.Count % 2 == 1 ? sorted[middle] : (sorted[middle - 1] + sorted[middle]) * 0.5f;
        }
    }
}
