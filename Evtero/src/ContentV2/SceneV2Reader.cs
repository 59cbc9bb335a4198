using Evtero.Content;
using Evtero.SceneV2.Resource;

namespace Evtero.ContentV2
{
	/// <summary>
	/// Reads a SceneV2 scene through the provider the factory picks for the stream; null when there
	/// is none.
	/// </summary>
	public class SceneV2Reader : IContentTypeReader<SceneResource>
	{
		public object ReadObject(ContentReader reader, object instance)
		{
			return ReadType(reader, instance);
		}

		public SceneResource ReadType(ContentReader reader, object instance)
		{
			SceneResource res = null;
			ISceneV2Provider loader = reader.ContentManager.ContentProviderFactory.GetSceneV2Provider(reader.BaseStream);
			if (loader != null)
			{
				res = loader.GetSceneResource();
			}
			return res;
		}
	}
}
