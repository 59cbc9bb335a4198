/*
 * Simulates particles on the base pool. Step receives milliseconds from the frame pulse and ages
 * and moves each live particle. It then compacts out dead particles and emits new ones at a fixed
 * gap until Duration has passed. Each new particle gets randomized start values from the emitter
 * settings, plus per-second deltas that bring its color, size and rotation to their end values as
 * its lifetime runs out.
 */
using System;

namespace Evtero.Particles
{
    public class ParticleSystem : AbstractParticleSystem
    {
        private readonly Random _random;

        /// <summary>
        /// Seconds accumulated toward the next emission.
        /// </summary>
        private float _emitCount;
        /// <summary>
        /// Seconds since Begin, compared with Duration.
        /// </summary>
        private float _elapsedTime;
        /// <summary>
        /// Milliseconds between emissions, used when EmissionRate is 0.
        /// </summary>
        private float _autoEmissionRate;

        public ParticleSystem(Random random, IFramePulse pulse, uint particlesCount)
            : base(pulse, particlesCount)
        {
            _random = random;
        }

        #region Abstract Overrides

        public override void Begin()
        {
            _elapsedTime = 0;
            _emitCount = 0;
            ParticlesCount = 0;

            if (Particles.Length > 0)
            {
                // This keeps the pool about full at steady state. LifeTime 2 s with variance 1 s
                // gives an average life of 2.5 s; with 100 slots that is 25 ms between emissions,
                // or 40 per second.
                _autoEmissionRate = (LifeTime + LifeTimeVariance*0.5f)/Particles.Length*1000;
            }
        }

        protected override void Step(float time)
        {
            float timeInSeconds = time*0.001f;
            _elapsedTime += timeInSeconds;

            for (int i = 0; i < ParticlesCount; i++)
            {
                if (!StepParticle(ref Particles[i], timeInSeconds))
                {
                    // Swap-remove: the last live particle fills the hole, and i steps back so the
                    // moved particle is aged this step too. Particle order is not preserved.
                    Particles[i] = Particles[ParticlesCount - 1];
                    ParticlesCount--;
                    i--;
                }
            }

            // Duration is in seconds; -1 means emit without limit.
            if (Duration == -1 || _elapsedTime < Duration)
            {
                _emitCount += timeInSeconds;

                // EmissionRate is a gap in milliseconds between particles, not a count per second,
                // so 25 becomes 0.025 s.
                float emitRate = (EmissionRate != 0 ? EmissionRate : _autoEmissionRate)*0.001f;

                if (emitRate > 0)
                {
                    // At 16 ms steps and a 0.025 s gap, nothing is emitted on the first step and
                    // one particle on the second, leaving 0.007 s. While the pool is full the
                    // accumulator keeps growing, so freed slots can be filled in a burst.
                    while (_emitCount >= emitRate && ParticlesCount < Particles.Length)
                    {
                        _emitCount -= emitRate;

                        InitParticle(ref Particles[ParticlesCount]);

                        // The new particle is advanced by the time still left in the accumulator,
                        // which spreads out emissions made within one step. A particle that dies
                        // at once is not counted, and its slot is reused.
                        if (StepParticle(ref Particles[ParticlesCount], _emitCount))
                        {
                            ParticlesCount++;
                        }
                    }
                }
            }
        }

        #endregion Abstract Overrides

        #region Protected Members

        protected bool StepParticle(ref Particle particle, float timeInSeconds)
        {
            particle.LifeTime -= timeInSeconds;

            // An expired particle is left unchanged apart from its lifetime, and the method
            // reports it dead.
            if (particle.LifeTime >= 0)
            {
                Vector2D direction = Vector2D.Zero;

                // Radial direction points away from the emit point. At the emit point itself there
                // is no radial direction, which also avoids normalizing a zero vector.
                if (particle.Position.X != 0 || particle.Position.Y != 0)
                {
                    Vector2D.Normalize(ref particle.Position, out direction);
                }

                Vector2D tangential = new Vector2D(direction.Y, -direction.X);

                Vector2D.Multiply(ref direction, particle.RadialAccel, out direction);
                Vector2D.Multiply(ref tangential, particle.TangentialAccel, out tangential);

                Vector2D tmp;
                Vector2D.Add(ref tangential, ref direction, out tmp);
                Vector2D.Add(ref Gravity, ref tmp, out tmp);
                // Acceleration is integrated into the velocity first, and the updated velocity
                // then into the position.
                Vector2D.Multiply(ref tmp, timeInSeconds, out tmp);

                Vector2D.Add(ref particle.Direction, ref tmp, out particle.Direction);

                Vector2D.Multiply(ref particle.Direction, timeInSeconds, out tmp);

                Vector2D.Add(ref particle.Position, ref tmp, out particle.Position);

                ColorF tmpColor;
                ColorF.Multiply(ref particle.DeltaColor, timeInSeconds, out tmpColor);

                ColorF.Add(ref particle.Color, ref tmpColor, out particle.Color);

                particle.Rotate += particle.DeltaRotate*timeInSeconds;

                particle.Size += particle.DeltaSize*timeInSeconds;

                particle.Frame += timeInSeconds*particle.FrameSpeed;

                return true;
            }
            return false;
        }

        protected void InitParticle(ref Particle particle)
        {
            // The emit point is fixed at birth, so moving the emitter later does not drag living
            // particles along.
            Vector2D.Add(ref EmitterPosition, ref WorldEmitterPosition, out particle.EmitPosition);

            //position
            float randomVar = 1 - (float) _random.NextDouble()*2;
            // randomVar is 1 minus 2 times a value in [0,1), so it lies in (-1, 1] and each
            // variance acts as a symmetric spread. A PositionVariance.X of 10 places the particle
            // up to 10 units to either side.
            particle.Position.X = PositionVariance.X*randomVar;

            randomVar = 1 - (float) _random.NextDouble()*2;
            particle.Position.Y = PositionVariance.Y*randomVar;

            randomVar = 1 - (float) _random.NextDouble()*2;
            // Angle and its spread are in degrees. The unit direction goes through the emitter's
            // world transform before being scaled by speed.
            float a = MathHelper.ToRadians(Angle + AngleVariance*randomVar);
            particle.Direction.X = (float) Math.Cos(a);
            particle.Direction.Y = (float) Math.Sin(a);
            Matrix2D.Multiply(ref WorldEmitterTransform, ref particle.Direction, out particle.Direction);

            randomVar = 1 - (float) _random.NextDouble()*2;
            Vector2D.Multiply(ref particle.Direction, Speed + SpeedVariance*randomVar, out particle.Direction);

            randomVar = 1 - (float) _random.NextDouble()*2;
            particle.RadialAccel = RadialAccel + RadialAccelVariance*randomVar;

            randomVar = 1 - (float) _random.NextDouble()*2;
            particle.TangentialAccel = TangentialAccel + TangentialAccelVariance*randomVar;

            // Unlike the other settings, the lifetime spread is one-sided: from LifeTime up to
            // LifeTime plus its variance.
            particle.LifeTime = LifeTime + LifeTimeVariance*(float) _random.NextDouble();

            ColorF beginColor = new ColorF(
                1 - (float) _random.NextDouble()*2,
                1 - (float) _random.NextDouble()*2,
                1 - (float) _random.NextDouble()*2,
                1 - (float) _random.NextDouble()*2);

            ColorF beginColorTemp;
            ColorF.Multiply(ref StartColorVariance, ref beginColor, out beginColorTemp);
            ColorF.Add(ref beginColorTemp, ref StartColor, out beginColorTemp);

            beginColor = new ColorF(
                1 - (float) _random.NextDouble()*2,
                1 - (float) _random.NextDouble()*2,
                1 - (float) _random.NextDouble()*2,
                1 - (float) _random.NextDouble()*2);

            ColorF endColor;
            ColorF.Multiply(ref EndColorVariance, ref beginColor, out endColor);
            ColorF.Add(ref endColor, ref EndColor, out endColor);
            // DeltaColor is the per-second change from the start color to the end color over this
            // particle's lifetime.
            ColorF.Sub(ref endColor, ref beginColorTemp, out endColor);
            ColorF.Divide(ref endColor, particle.LifeTime, out particle.DeltaColor);
            particle.Color = beginColorTemp;

            randomVar = 1 - (float) _random.NextDouble()*2;
            float beginSize = StartSize + StartSizeVariance*randomVar;

            randomVar = 1 - (float) _random.NextDouble()*2;
            float endSize = EndSize + EndSizeVariance*randomVar;
            particle.Size = beginSize;
            // Size uses the same scheme: going from 10 to 30 over 2 s gives a DeltaSize of 10 per
            // second.
            particle.DeltaSize = (endSize - beginSize)/particle.LifeTime;

            randomVar = 1 - (float) _random.NextDouble()*2;
            float beginAngle = StartRotate + StartRotateVariance*randomVar;

            randomVar = 1 - (float) _random.NextDouble()*2;
            float endAngle = EndRotate + EndRotateVariance*randomVar;
            particle.Rotate = beginAngle;
            particle.DeltaRotate = (endAngle - beginAngle)/particle.LifeTime;

            randomVar = 1 - (float) _random.NextDouble()*2;
            particle.Frame = this.StartFrame + this.StartFrameVariance*randomVar;

            randomVar = 1 - (float) _random.NextDouble()*2;
            particle.FrameSpeed = this.FrameSpeed + this.FrameSpeedVariance*randomVar;
        }

        #endregion Protected Members
    }
}
