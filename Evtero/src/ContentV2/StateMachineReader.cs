/*
 * Builds a state machine resource from a content stream by getting a provider for the reader's
 * base stream from the content manager's factory.
 */
using Evtero.Content;
using Evtero.SceneV2.Resource;

namespace Evtero.ContentV2
{
	public class StateMachineReader : IContentTypeReader<StateMachineResource>
	{

		#region IContentTypeReader implementation

		public object ReadObject (ContentReader reader, object instance)
		{
			// The untyped entry point passes instance along to ReadType, which does not use it.
			return ReadType (reader, instance);
		}

		public StateMachineResource ReadType (ContentReader reader, object instance)
		{
			StateMachineResource res = null;

			IStateMachineProvider loader = reader.ContentManager.ContentProviderFactory.GetStateMachineProvider (reader.BaseStream);
			// With no provider the result stays null, so callers must handle a missing resource.
			if (loader != null) {
				res = loader.GetStateMachineResource ();
			}

			return res;
		}

		#endregion
	}
}
