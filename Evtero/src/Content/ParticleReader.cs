/*
 * Reads a ParticleResource from the particles provider that the content manager's factory returns
 * for the stream, or gives null when no provider is available.
 */
using Evtero.Particles;

namespace Evtero.Content
{
	public class ParticleReader : IContentTypeReader<ParticleResource>
	{
		public object ReadObject (ContentReader reader, object instance)
		{
			return ReadType (reader, instance);
		}

		public ParticleResource ReadType (ContentReader reader, object instance)
		{
			ParticleResource resource = null;
			IParticlesProvider provider = reader.ContentManager.ContentProviderFactory.GetParticlesProvider (reader.BaseStream);
			if (provider != null) {
				resource = provider.GetParticleResource ();
			}
			return resource;
		}
	}
}
