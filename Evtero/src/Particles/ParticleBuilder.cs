/*
 * Builds a ParticleSystem from a particle resource, sizing the pool from MaxParticles and copying
 * each emitter setting across under its matching name. The frame settings and EmissionRate are not
 * assigned. They stay 0, so Step falls back to the automatic emission gap that Begin computes.
 */
using System;

namespace Evtero.Particles
{
    public static class ParticleBuilder
    {
        public static AbstractParticleSystem BuildParticle(ParticleResource resource, IFramePulse pulse,
            Random random)
        {
            // The initializer assignments run after the constructor. The constructor has already
            // called Begin through MaxParticlesCount, so Begin saw these fields at their defaults.
            return new ParticleSystem(random, pulse, (uint) resource.MaxParticles)
            {
                Duration = resource.Duration,
                Angle = resource.Angle,
                AngleVariance = resource.AngleVariance,
                EmitterPosition = resource.SourcePosition,
                PositionVariance = resource.SourcePositionVariance,
                EndColor = resource.FinishColor,
                EndColorVariance = resource.FinishColorVariance,
                StartColor = resource.StartColor,
                StartColorVariance = resource.StartColorVariance,
                Speed = resource.Speed,
                SpeedVariance = resource.SpeedVariance,
                RadialAccel = resource.RadialAcceleration,
                RadialAccelVariance = resource.RadialAccelVariance,
                TangentialAccel = resource.TangentialAcceleration,
                TangentialAccelVariance = resource.TangentialAccelVariance,
                StartSize = resource.StartParticleSize,
                StartSizeVariance = resource.StartParticleSizeVariance,
                EndSize = resource.FinishParticleSize,
                EndSizeVariance = resource.FinishParticleSizeVariance,
                Gravity = resource.Gravity,
                StartRotate = resource.RotationStart,
                StartRotateVariance = resource.RotationStartVariance,
                EndRotate = resource.RotationEnd,
                EndRotateVariance = resource.RotationEndVariance,
                LifeTime = resource.LifeSpan,
                LifeTimeVariance = resource.LifeSpanVariance
            };
        }
    }
}
