/*
 * Turns a content stream into an actions resource by handing the reader's base stream to a
 * provider taken from the content manager's factory.
 */
using Evtero.Content;
using Evtero.SceneV2.Resource;

namespace Evtero.ContentV2
{
	public class ActionsReader : IContentTypeReader<ActionsResource>
	{

		#region IContentTypeReader implementation

		public object ReadObject (ContentReader reader, object instance)
		{
			return ReadType (reader, instance);
		}

		public ActionsResource ReadType (ContentReader reader, object instance)
		{
			ActionsResource res = null;

			// Fetch a new loader
			IActionsProvider loader = reader.ContentManager.ContentProviderFactory.GetActionsProvider (reader.BaseStream);
			// If no provider matches this stream, the method returns null instead of throwing.
			if (loader != null) {
				res = loader.GetActionsResource ();
			}

			return res;
		}

		#endregion
	}
}
