/*
 * Reads a SceneResource through the scene provider for the stream and tags it with the asset's
 * name; the result is null when no provider is returned.
 */
using Evtero.Scene.Resource;

namespace Evtero.Content
{
	public class SceneReader : IContentTypeReader<SceneResource>
	{
		public object ReadObject (ContentReader reader, object instance)
		{
			return ReadType (reader, instance);
		}

		public SceneResource ReadType (ContentReader reader, object instance)
		{
			SceneResource sceneResource = null;
			ISceneResourceProvider provider = reader.ContentManager.ContentProviderFactory.GetSceneResourceProvider (reader.BaseStream);
			if (provider != null) {
				sceneResource = provider.GetSceneResource ();
				// Records which asset this scene was loaded from.
				sceneResource.AssetName = reader.ResourceInfo.Name;
			}
			return sceneResource;
		}
	}
}
