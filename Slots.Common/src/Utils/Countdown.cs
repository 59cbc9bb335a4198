using System;

namespace Slots.Common.Utils
{
    /// <summary>
    /// Counts down the time that timeLeft gives. Each Update shows the time left when its whole
    /// second changed; when the time runs out, finished is called once.
    /// </summary>
    public class Countdown
    {
        private readonly Func<TimeSpan> _timeLeft;
        private readonly Action<TimeSpan> _tick;
        private readonly Action _finished;
        private long _lastSeconds = -1;
        private bool _isFinished;

        public Countdown(Func<TimeSpan> timeLeft, Action<TimeSpan> tick, Action finished)
        {
            _timeLeft = timeLeft;
            _tick = tick;
            _finished = finished;
        }

        public void Update()
        {
            var left = _timeLeft();
            if (left > TimeSpan.Zero)
            {
                _isFinished = false;
                var seconds = (long)left.TotalSeconds;
                if (seconds != _lastSeconds)
                {
                    _lastSeconds = seconds;
                    _tick(TimeSpan.FromSeconds(seconds));
                }
                return;
            }
            if (!_isFinished)
            {
                _isFinished = true;
                _lastSeconds = -1;
                _finished();
            }
        }
    }
}
