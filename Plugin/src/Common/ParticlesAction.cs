/*
 * Wraps a particle system as an interval action. The constructor derives the action's duration
 * from the system's emission time and particle lifetimes. Begin starts the system before the base
 * action. Each Update forwards the elapsed time through a private frame pulse, which raises its
 * FramePulsate event only when it has subscribers.
 */
using System;
using Evtero;
using Evtero.Actions;
using Evtero.Particles;

namespace Plugin.Common
{
    public class ParticlesAction : AbstractIntervalAction
    {
        #region Fields

        private AbstractParticleSystem particleSystem;
        private ObsoleteFramePulse manualFramePulse;

        #endregion

        #region Constructors

        public ParticlesAction(AbstractParticleSystem particleSystem)
        {
            manualFramePulse = new ObsoleteFramePulse();
            this.particleSystem = particleSystem;
            // A finite emission lasts until its last particle can die, scaled by 1000: Duration 2,
            // LifeTime 1 and variance 0.5 give (2+1+0.5)*1000 = 3500. A negative system duration
            // marks infinite emission and yields -1.
            if (particleSystem.Duration >= 0f)
               Duration = (particleSystem.Duration + particleSystem.LifeTime + particleSystem.LifeTimeVariance) * 1000;
            else 
            {
               // if infinite
               Duration = - 1.0f; 
            }
        }

        #endregion

        #region Public methods

        public override void Begin()
        {
            if (particleSystem != null)
            {
               particleSystem.Begin();
            }

            base.Begin();
        }

        #endregion

        protected override void Update(float elapsedtime, float lastupdatetime)
        {
            manualFramePulse.Pulsate(1, elapsedtime);
        }

        private sealed class ObsoleteFramePulse : IManualFramePulse
        {
            public event Action<float> FramePulsate;

            public float TimeScale { get; set; }

            public void Pulsate(uint frameUID, float time)
            {
                if(FramePulsate != null)
                {
                    FramePulsate(time);
                }
            }
        }
    }
}
