using System;
using System.Threading;
using System.Threading.Tasks;
using Evtero;
using BrivaRix.Common.Utils;
using Slots.Common.Exceptions;
using Slots.Common.Utils;

namespace BrivaRix.Common.Screens.DailyBonus
{
    /// <summary>
    /// Spins the wheel object, deflects the lug when a sector boundary passes it, and stops on a
    /// requested sector with an eased slow-down.
    /// </summary>
    public class RotationController : IDisposable
    {
        private readonly IRotateable _sectorsObject;
        private readonly IRotateable _lugObject;
        private readonly IRotateable _blinkingSectorObject;
        private const float MaxLugDeflection = 20;  // plank deflection in degrees
        private const float LugResistence = 0.1f;
        private const int SectorsCount = 15;
        /// <summary>
        /// Speed is added to the angle once per animator step, so it is degrees per step, not per
        /// second.
        /// </summary>
        private const float MaxVelocity = 6f;  // degrees per 17 ms
        private const float AccelerationDuration = 3000f;  // in ms
        /// <summary>
        /// The slow-down always covers at least this many full turns before reaching the target
        /// sector.
        /// </summary>
        private const float MinBreakingTurnoverCount = 3;  // min count of rotaction in duration of breaking

        /// <summary>
        /// With 15 sectors each sector spans 24 degrees and half a sector 12 degrees.
        /// </summary>
        private readonly float SectorAngle = 360f / SectorsCount;
        private readonly float HalfSectorAngle = 360f / SectorsCount / 2f;

        /// <summary>
        /// Wheel angle (mod 360) at which sector 0 stands under the lug; sector i stands there at
        /// this angle minus i sectors.
        /// </summary>
        private readonly float _lugOffsetAngle = 360;
        private readonly IFramePulse _pulser;
        private Animator _animator;

        /// <summary>
        /// Initialised to an empty handler so it can be raised without a null check.
        /// </summary>
        public event Action CollidedWithLug = () => { };

        /// <summary>
        /// Raised when the slow-down starts, with its duration in ms.
        /// </summary>
        public event Action<float> Stopping = t => { };

        private float _currentSpeed;
        private GameTime _currentGameTime;
        private CancellationTokenSource _cancellationTokenSource;
        private Task _acceleratingTask;
        private Task _decelerationTask;

        public RotationController(IRotateable sectorsObject, IRotateable lugObject, IRotateable blinkingSectorObject)
        {
            _sectorsObject = sectorsObject;
            _lugObject = lugObject;
            _blinkingSectorObject = blinkingSectorObject;
        }

        /// <summary>
        /// A wheel of sectorsCount sectors whose lug (may be null) stands at lugOffsetAngle, driven
        /// by the frames of game; it has no blinking sector.
        /// </summary>
        public RotationController(IRotateable sectorsObject, IRotateable lugObject, int sectorsCount, float lugOffsetAngle, IFramePulse game)
        {
            _sectorsObject = sectorsObject;
            _lugObject = lugObject;
            SectorAngle = 360f / sectorsCount;
            HalfSectorAngle = SectorAngle / 2f;
            _lugOffsetAngle = lugOffsetAngle;
            _pulser = game;
        }

        /// <summary>
        /// Puts the wheel at rest on sectorToStop at once (a restored wheel that already stopped).
        /// </summary>
        public void SetStoppedSector(int sectorToStop)
        {
            _sectorsObject.Angle = (_lugOffsetAngle - SectorAngle * sectorToStop) % 360;
            if (_blinkingSectorObject != null)
            {
                _blinkingSectorObject.Angle = 360 - _sectorsObject.Angle;
            }
        }

        private Animator CreateAnimator()
        {
            _animator = _pulser != null ? new Animator(_pulser) : new Animator();
            return _animator;
        }

        /// <summary>
        /// Fire-and-forget: speeds up from 0 to MaxVelocity over AccelerationDuration, then spins
        /// at constant speed until StopAsync cancels the token.
        /// </summary>
        public async void Start()
        {
            _cancellationTokenSource = new CancellationTokenSource();
            using (var animator = CreateAnimator()) {
                // The lambda stores each interpolated speed in _currentSpeed before adding it, so
                // Update sees the live speed during the speed-up.
                _acceleratingTask = animator.CustomInterpolationAsync(AccelerationDuration, 0, MaxVelocity, v => _sectorsObject.Angle += _currentSpeed = v, MathHelper.LinearInterpolation, Tweeners.Quad.EaseInOnUnitInterval);

                await _acceleratingTask;
            }

            using (var animator = CreateAnimator()) { 
                _currentSpeed = MaxVelocity;
                await animator.InfiniteDiscreteAnimation(MaxVelocity, v => _sectorsObject.Angle += v, _cancellationTokenSource.Token);                
            }
        }

        /// <summary>
        /// Must run after Start, because it awaits _acceleratingTask and cancels the token that
        /// Start created; called first, these are null and an AnalyticException is thrown instead.
        /// </summary>
        public async Task StopAsync(int sectorToStop)
        {
            try {
                await _acceleratingTask;
                _cancellationTokenSource.Cancel();

                // for only 360 < current angle < 0
                _sectorsObject.Angle = _sectorsObject.Angle % 360;

                // d = v0 * t + a * t^2 / 2;
                // We don't know where we are accelerating, therefore, let there be an angular difference between 
                // our angle and the sector rotated to the lug
                // distance = MinBreakingTurnoverCount full turns + difference
                var angle = _lugOffsetAngle - SectorAngle * sectorToStop + 360 * MinBreakingTurnoverCount - _sectorsObject.Angle;

                // So, d — our angle need to turn, 
                //     v0 — our current speed,
                //     tick — the duration of one cycle, we don't have a fixed speed, therefore we either getting tick from the value of frame or exchange value for the normal FPS (my iPhone counts 17 ms for one frame)
                // t = 2d / v0

                var currentTick = (_currentGameTime == null) ? 17f : (float)_currentGameTime.ElapsedTime.TotalMilliseconds;
                // Example: at a 17 ms tick, currentV is 6 / 17, about 0.353 degrees per ms, so t
                // comes out in milliseconds.
                var currentV = MaxVelocity * 1 / currentTick;
                // Under constant deceleration to zero, distance = v0 * t / 2, which gives t = 2d /
                // v0.
                var t = 2 * angle / currentV;

                var divider = (float)System.Math.Sqrt(2) / 1.88562f;
                // The result is the duration passed to the ease-out animation.
                var deceleratingDuration = t * divider;
                Stopping(deceleratingDuration);

                using (var animator = CreateAnimator()) {
                    float previousAngle = 0;
                    // Interpolates to the absolute end angle of the current angle plus the full
                    // distance, so the wheel lands with the chosen sector at the lug.
                    _decelerationTask = animator.CustomInterpolationAsync(deceleratingDuration, _sectorsObject.Angle, angle + _sectorsObject.Angle, a => {
                        // Speed is the change between frames, which lets Update keep ticking the
                        // lug while the wheel slows.
                        _currentSpeed = a - previousAngle;
                        previousAngle = a;
                        _sectorsObject.Angle = a;
                    }, MathHelper.LinearInterpolation, Tweeners.Quad.EaseOutOnUnitInterval);

                    await _decelerationTask;
                }
                // Zero speed stops the lug handling in Update.
                _currentSpeed = 0;
                // Negating the wheel angle turns the highlight back to the sector now under the
                // lug.
                if (_blinkingSectorObject != null)
                {
                    _blinkingSectorObject.Angle = 360 - _sectorsObject.Angle;
                }
            }
            catch (NullReferenceException) {
                // The message lists which references were null, so the reported failure shows the
                // cause.
                var message = "RotationController StopAsync(int sectorToStop) ";

                if (_cancellationTokenSource == null)
                {
                    message += "_cancellationTokenSource == null; ";
                }
                if (_sectorsObject == null)
                {
                    message += "_sectorsObject == null; ";
                }
                if (_currentGameTime == null)
                {
                    message += "_currentGameTime == null; ";
                }
                else
                {
                    _ = _currentGameTime.ElapsedTime;
                }
                if (_blinkingSectorObject == null)
                {
                    message += "_blinkingSectorObject == null; ";
                }

                throw new AnalyticException(message);
            }
        }

        /// <summary>
        /// Call every frame. It records the frame time used by StopAsync and moves the lug only
        /// while the wheel is turning.
        /// </summary>
        public void Update(GameTime time)
        {
            _currentGameTime = time;
            if (_currentSpeed > 0 && _lugObject != null) {
                // A hit is registered when the angle passed a sector boundary, at half-sector
                // offsets, within the last step's movement. Example: at angle 37 with speed 6, (37
                // - 12) % 24 = 1 <= 6, so it collides.
                if ((_sectorsObject.Angle > HalfSectorAngle) &&
                    (((_sectorsObject.Angle - HalfSectorAngle) % SectorAngle <= _currentSpeed))) {
                    CollidedWithLug();
                    _lugObject.Angle = -MaxLugDeflection;
                } else {
                    if (_lugObject.Angle < 0) {
                        // The lug eases back toward 0 at 0.1 degree per ms, so a full 20 degree
                        // deflection returns in about 200 ms if no hit comes in between.
                        _lugObject.Angle += LugResistence * (float)time.ElapsedTime.TotalMilliseconds;
                    }
                }
            }
        }

        /// <summary>
        /// Update for a frame pulse of elapsedTime ms.
        /// </summary>
        public void Update(float elapsedTime)
        {
            Update(new GameTime(TimeSpan.Zero, TimeSpan.FromMilliseconds(elapsedTime)));
        }

        /// <summary>
        /// Ends the spinning and any slow-down under way.
        /// </summary>
        public void Dispose()
        {
            _currentSpeed = 0;
            if (_cancellationTokenSource != null)
            {
                _cancellationTokenSource.Cancel();
            }
            if (_animator != null)
            {
                _animator.Dispose();
            }
        }
    }
}
