namespace Evtero.Particles
{
    /// <summary>
    /// A particle system as its renderer reads it: the particles and how many are live.
    /// </summary>
    public interface IParticleSystem
    {
        Particle[] GetParticles();

        int ParticleCount { get; }
    }
}
