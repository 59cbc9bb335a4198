/*
 * Holds emitter settings and a fixed-size particle pool for particle system implementations, and
 * drives them from a frame pulse. Each FramePulsate passes the elapsed time to Step. Only the
 * first ParticlesCount entries of Particles are live. GetParticles returns the whole array, so a
 * reader must take ParticleCount alongside it.
 */
namespace Evtero.Particles
{
    public abstract class AbstractParticleSystem : IParticleSystem
    {
        private IFramePulse _framePulse;

        protected Particle[] Particles;
        protected int ParticlesCount;

        public Vector2D WorldEmitterPosition;
        public Matrix2D WorldEmitterTransform;
        public float Duration;

        public Vector2D EmitterPosition;
        public Vector2D PositionVariance;
        public float Angle;
        public float AngleVariance;
        public float LifeTime;
        public float LifeTimeVariance;
        public float EmissionRate;
        public Vector2D Gravity;
        public float StartRotate;
        public float StartRotateVariance;
        public float EndRotate;
        public float EndRotateVariance;
        public float Speed;
        public float SpeedVariance;
        public float TangentialAccel;
        public float TangentialAccelVariance;
        public float RadialAccel;
        public float RadialAccelVariance;
        public float StartSize;
        public float StartSizeVariance;
        public float EndSize;
        public float EndSizeVariance;
        public ColorF StartColor;
        public ColorF StartColorVariance;
        public ColorF EndColor;
        public ColorF EndColorVariance;
        public float StartFrame;
        public float StartFrameVariance;
        public float FrameSpeed;
        public float FrameSpeedVariance;

        public AbstractParticleSystem(IFramePulse pulse, uint particlesCount)
        {
            FramePulse = pulse;
            // A Duration of -1 means emission has no time limit.
            Duration = -1;
            // This runs the MaxParticlesCount setter, which calls the abstract Begin before any
            // derived constructor body has run. Begin must therefore not rely on state that a
            // derived constructor sets.
            MaxParticlesCount = particlesCount;
            WorldEmitterPosition = Vector2D.Zero;
            WorldEmitterTransform = Matrix2D.Identity;
        }

        #region Public Members

        public uint MaxParticlesCount
        {
            get { return (uint) Particles.Length; }
            set
            {
                // Resizing discards every live particle and restarts the system through Begin.
                ParticlesCount = 0;
                Particles = new Particle[value];
                Begin();
            }
        }

        public int ParticleCount
        {
            get { return ParticlesCount; }
        }

        public IFramePulse FramePulse
        {
            get { return _framePulse; }
            set
            {
                // Unsubscribing the old pulse first stops Step from being driven by two pulses at
                // once.
                if (_framePulse != null)
                {
                    _framePulse.FramePulsate -= FramePulse_FramePulsate;
                }

                _framePulse = value;

                if (_framePulse != null)
                {
                    _framePulse.FramePulsate += FramePulse_FramePulsate;
                }
            }
        }

        public abstract void Begin();

        public Particle[] GetParticles()
        {
            // This is the very array the system writes into. Entries at or beyond ParticleCount
            // may still hold data from dead particles.
            return Particles;
        }

        #endregion //Public Members

        #region Protected Members

        protected abstract void Step(float time);

        #endregion

        #region Events

        private void FramePulse_FramePulsate(float elapsedTime)
        {
            Step(elapsedTime);
        }

        #endregion
    }
}
