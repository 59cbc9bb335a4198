using Evtero.Particles;

namespace Evtero.Content
{
	/// <summary>
	/// Reads the particle settings of one stream.
	/// </summary>
	public interface IParticlesProvider
	{
		ParticleResource GetParticleResource();
	}
}
