using System;
using Evtero;
using Evtero.Scene;
using Evtero.SceneV2;

namespace BrivaRix.Common.Screens.SuperBonus
{
    /// <summary>
    /// Drives the super bonus wheel. Run turns both rings slowly; LaunchBall sends the ball round
    /// the other way; Stop slows everything down so that the ball drops between the amount sector
    /// on the big ring and the multiplier sector on the little ring, then raises BallStopped.
    /// Sector i sits at i * 30 degrees of its ring, so a ring at angle A shows sector i under the
    /// ball when A = ball angle - i * 30.
    /// </summary>
    public class RouletteController
    {
        private const int SECTORS = 12;
        private const float SECTOR_ANGLE = 360f / SECTORS;

        private const float IDLE_OUTER_SPEED = 15f;
        private const float IDLE_INNER_SPEED = -20f;
        private const float SPIN_OUTER_SPEED = 90f;
        private const float SPIN_INNER_SPEED = -120f;
        private const float SPIN_BALL_SPEED = -360f;

        /// <summary>
        /// Seconds from Stop to the ball resting.
        /// </summary>
        private const float STOP_TIME = 3f;

        private enum Mode
        {
            Idle,
            Spinning,
            Stopping,
            Stopped
        }

        private readonly Roulette _roulette;
        private readonly Vector2D _ballStartPosition;
        private Mode _mode = Mode.Stopped;

        private float _stopElapsed;
        private float _outerFrom, _outerTo;
        private float _innerFrom, _innerTo;
        private float _ballFrom, _ballTo;

        public event Action BallStopped;

        public RouletteController(SceneObject scene, SceneObjectModel bigCircle, SceneObjectModel littleCircle, SceneObjectModel bigShadow,
            SceneObjectModel centerShadow, SceneObjectModel centerWheel, SceneObjectModel ball, SceneObject soBall,
            Numeric ballProgress, Vector2D ballStartPosition)
        {
            _roulette = new Roulette(bigCircle, littleCircle, bigShadow, centerShadow, centerWheel, ball, soBall, ballProgress);
            _ballStartPosition = ballStartPosition;
            Reinit();
        }

        /// <summary>
        /// Puts the rings at rest at angle 0 and the ball back at its start.
        /// </summary>
        public void Reinit()
        {
            _mode = Mode.Stopped;
            _roulette.OuterAngle = 0;
            _roulette.InnerAngle = 0;
            _roulette.BallAngle = 0;
            _roulette.BallPosition = _ballStartPosition;
            _roulette.BallProgress = 0;
            _roulette.OuterSpeed = _roulette.InnerSpeed = _roulette.BallSpeed = 0;
            _roulette.ResetParticles();
        }

        /// <summary>
        /// Slow turning of the rings while waiting for the spin.
        /// </summary>
        public void Run()
        {
            _mode = Mode.Idle;
            _roulette.OuterSpeed = IDLE_OUTER_SPEED;
            _roulette.InnerSpeed = IDLE_INNER_SPEED;
            _roulette.BallSpeed = 0;
        }

        public void LaunchBall()
        {
            _mode = Mode.Spinning;
            _roulette.BallPosition = _ballStartPosition;
            _roulette.BallProgress = 0;
            _roulette.ResetParticles();
            _roulette.OuterSpeed = SPIN_OUTER_SPEED;
            _roulette.InnerSpeed = SPIN_INNER_SPEED;
            _roulette.BallSpeed = SPIN_BALL_SPEED;
        }

        /// <summary>
        /// Each part travels on in its own direction and eases out onto its end angle within
        /// STOP_TIME: the ball about half the way its speed would take it, each ring onto the
        /// sector asked for.
        /// </summary>
        public void Stop(int amountSegmentId, int multiplierSegmentId)
        {
            if (_mode == Mode.Idle || _mode == Mode.Stopped)
            {
                LaunchBall();
            }
            _stopElapsed = 0;
            _ballFrom = _roulette.BallAngle;
            _ballTo = _ballFrom + _roulette.BallSpeed * STOP_TIME * 0.5f;
            _outerFrom = _roulette.OuterAngle;
            _outerTo = Target(_outerFrom, _ballTo - amountSegmentId * SECTOR_ANGLE, _roulette.OuterSpeed);
            _innerFrom = _roulette.InnerAngle;
            _innerTo = Target(_innerFrom, _ballTo - multiplierSegmentId * SECTOR_ANGLE, _roulette.InnerSpeed);
            _mode = Mode.Stopping;
        }

        /// <summary>
        /// The end angle equal to wanted (mod 360) that lies ahead of from in the direction of
        /// speed, at least half its stopping distance away, so the ring never turns back.
        /// </summary>
        private static float Target(float from, float wanted, float speed)
        {
            var direction = speed < 0 ? -1f : 1f;
            var minTravel = Math.Abs(speed) * STOP_TIME * 0.5f;
            var travel = ((wanted - from) * direction % 360f + 360f) % 360f;
            while (travel < minTravel)
            {
                travel += 360f;
            }
            return from + travel * direction;
        }

        public void Update(GameTime time)
        {
            var dt = (float)time.ElapsedTime.TotalSeconds;
            switch (_mode)
            {
                case Mode.Idle:
                case Mode.Spinning:
                    _roulette.OuterAngle += _roulette.OuterSpeed * dt;
                    _roulette.InnerAngle += _roulette.InnerSpeed * dt;
                    _roulette.BallAngle += _roulette.BallSpeed * dt;
                    break;
                case Mode.Stopping:
                    _stopElapsed = Math.Min(STOP_TIME, _stopElapsed + dt);
                    var t = _stopElapsed / STOP_TIME;
                    // Ease out: full speed at first, at rest at the end.
                    var eased = 1f - (1f - t) * (1f - t);
                    _roulette.OuterAngle = _outerFrom + (_outerTo - _outerFrom) * eased;
                    _roulette.InnerAngle = _innerFrom + (_innerTo - _innerFrom) * eased;
                    _roulette.BallAngle = _ballFrom + (_ballTo - _ballFrom) * eased;
                    _roulette.BallProgress = t;
                    if (_stopElapsed >= STOP_TIME)
                    {
                        _mode = Mode.Stopped;
                        _roulette.OuterSpeed = _roulette.InnerSpeed = _roulette.BallSpeed = 0;
                        BallStopped.SafeInvoke();
                    }
                    break;
            }
        }
    }
}
