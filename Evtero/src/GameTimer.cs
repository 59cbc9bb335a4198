/*
 * Counts down an interval using the elapsed time that an IFramePulse reports with each frame
 * pulse, raising Elapsed when it reaches zero and then either reloading the interval or stopping.
 * The first period can differ from the later ones. Constructors without a pulser use the static
 * default, so SetDefaultPulser must run first, or Initialize throws. The static Wait methods wrap
 * a one-shot timer in a Task that completes when the timer fires or is cancelled through the
 * token.
 */
using System;
using Android.Util;
using System.Threading.Tasks;
using System.Threading;

namespace Evtero
{
    // ------------------------------------------ //

    public class GameTimer
    {
        public enum TimerMode
        {
            OnlyOnce,
            ResetOnComplete,

            // Other names callers use for the two modes.
            Single = OnlyOnce,
            One = OnlyOnce,
            OneTime = OnlyOnce,
            OneShot = OnlyOnce,
            Repeat = ResetOnComplete,
            Cycled = ResetOnComplete,
            Infinite = ResetOnComplete,
        }

        public event Action Elapsed = delegate { };

        static IFramePulse DefaultPulser;

        public GameTimer(float firstInterval, float otherIntervals)
        {
            Initialize(firstInterval, otherIntervals, DefaultPulser, TimerMode.ResetOnComplete);
        }

        public GameTimer(float interval, TimerMode mode = TimerMode.ResetOnComplete)
        {
            Initialize(interval, interval, DefaultPulser, mode);
        }

        public GameTimer(float firstInterval, float otherIntervals, IFramePulse pulser)
        {
            Initialize(firstInterval, otherIntervals, pulser, TimerMode.ResetOnComplete);
        }

        public GameTimer(float interval, IFramePulse pulser, TimerMode mode = TimerMode.ResetOnComplete)
        {
            Initialize(interval, interval, pulser, mode);
        }

        protected GameTimer(float interval, IFramePulse pulser, bool weak)
        {
            // The public constructors all leave weak at its default of true; this one lets the
            // caller choose, and it always makes a one-shot timer.
            Initialize(interval, interval, pulser ?? DefaultPulser, TimerMode.OnlyOnce, weak);
        }

        void Initialize(float firstInterval, float otherIntervals, IFramePulse pulser, TimerMode mode, bool weak = true)
        {
            if (pulser == null)
            {
                throw new InvalidOperationException("GameTimer is not initialized with proper pulser");
            }
            _interval = otherIntervals;
            _pulser = pulser;
            _mode = mode;
            _left = firstInterval;
            _isRunning = true;

            if (weak)
            {
                _eventHandler = WeakEventHandler.Make(pulser, this, (c, t) => c.Update(t), (s, e) => s.FramePulsate -= e);
            }
            else
            {
                // A direct delegate to Update makes the pulser's event hold a reference to this
                // timer until Stop removes it.
                _eventHandler = Update;
            }
			_pulser.FramePulsate += _eventHandler;
        }

        void Update(float elapsedTime)
        {
            if (_isRunning)
            {
                // Time below zero is kept until Fire reloads it: with an interval of 100 and
                // frames of 40 the count goes 60, 20, -20 and fires on the third frame, dropping
                // the 20 of overshoot.
                _left -= elapsedTime;
                if (_left <= 0.0f)
                {
                    Fire();
                }
            }
        }

        public double Left { get { return _left; } }

        public void Stop()
        {
            _pulser.FramePulsate -= _eventHandler;
            _isRunning = false;
        }

        public void Start()
        {
            // A restart always reloads the later interval, not the first one; removing the handler
            // before adding it keeps a single subscription.
            if (!_isRunning)
            {
				_pulser.FramePulsate -= _eventHandler;
                _left = _interval;
                _isRunning = true;
				_pulser.FramePulsate += _eventHandler;
            }
        }

        public void Reset()
        {
            // Changes only the remaining time; a stopped timer stays stopped.
            _left = _interval;
        }

        public void ResetTo(float interval)
        {
            _left = interval;
        }

        public void Fire()
        {
            // Calling Fire on a running timer acts as if the interval had just run out; on a
            // stopped timer it does nothing.
            if (_isRunning)
            {
                if (_mode == TimerMode.ResetOnComplete) 
                {
                    _left = _interval;
                }
                else
                {
                    // Stop runs before Elapsed, so a handler can call Start to run a one-shot
                    // timer again.
                    Stop();
                }
                Elapsed();
            }
        }

        public static Task Wait(TimeSpan timeSpan, CancellationToken cancellationToken = default(CancellationToken), IFramePulse pulseSource = null)
        {
            // The int cast truncates fractions of a millisecond, so 1.9 ms waits 1.
            return Wait((int)timeSpan.TotalMilliseconds, cancellationToken, pulseSource);
        }

        public static Task Wait(int milliseconds, CancellationToken cancellationToken = default(CancellationToken), IFramePulse pulseSource = null)
        {
            var taskSource = new TaskCompletionSource<Unit>();
            // The interval is in milliseconds only when the pulser reports milliseconds, as
            // PulserPass does.
            var timer = new GameTimer(milliseconds, pulseSource, false);

            var registration = default(CancellationTokenRegistration);
            Action onTimer = () =>
            {
                taskSource.SetResult(Unit.Nothing);
                // Once the timer fires, the registration is disposed so the token no longer holds
                // the cancel callback.
                registration.Dispose();
            };
            timer.Elapsed += onTimer;

            registration = cancellationToken.Register(() =>
            {
                // Cancelling only detaches the handler and cancels the task; the timer keeps
                // counting and stops itself when it fires.
                timer.Elapsed -= onTimer;
                taskSource.TrySetCanceled();
            });
            return taskSource.Task;
        }

        public static void SetDefaultPulser(IFramePulse pulser)
        {
            DefaultPulser = pulser;
        }

        float _interval;

        IFramePulse _pulser;
        TimerMode _mode;
        double _left;
        bool _isRunning;
        Action<float> _eventHandler;
    }
}
