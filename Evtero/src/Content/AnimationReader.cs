/*
 * Reads an animation array by asking the content manager's provider factory for an animation
 * provider for the reader's stream; the result is null when no provider is returned.
 */
using Evtero.Scene.Resource;

namespace Evtero.Content
{
	public class AnimationReader : IContentTypeReader<Animation[]>
	{
		/// <summary>
		/// Untyped entry point that forwards to ReadType; the instance argument is not used.
		/// </summary>
		public object ReadObject (ContentReader reader, object instance)
		{
			return ReadType (reader, instance);
		}

		public Animation[] ReadType (ContentReader reader, object instance)
		{
			Animation[] animations = null;
			IAnimationProvider provider = reader.ContentManager.ContentProviderFactory.GetAnimationProvider (reader.BaseStream);
			if (provider != null) {
				animations = provider.GetAnimationResource ();
			}
			return animations;
		}
	}
}
