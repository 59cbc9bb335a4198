using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Evtero.Content
{
	/// <summary>
	/// Reads a JSON document whose root is an object.
	/// </summary>
	public class JObjectReader : IContentTypeReader<JObject>
	{
		public object ReadObject(ContentReader reader, object instance)
		{
			return ReadType(reader, instance);
		}

		public JObject ReadType(ContentReader reader, object instance)
		{
			using (StreamReader text = new StreamReader(reader.BaseStream))
			using (JsonTextReader json = new JsonTextReader(text))
			{
				return JObject.Load(json);
			}
		}
	}
}
