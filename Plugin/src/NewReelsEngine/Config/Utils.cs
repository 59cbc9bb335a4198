/*
 * Reads a typed value under a JSON key and returns the given default when the key is absent; the
 * config loaders pass the current field value to keep it.
 */
namespace NewReelsEngine.Config
{
	using Newtonsoft.Json.Linq;

	internal class Utils
	{
		public static int ReadInt (JObject json, string key, int def)
		{
			return (json[key] != null) ? (int)json[key] : def;
		}
		
		public static bool ReadBool (JObject json, string key, bool def)
		{
			return (json[key] != null) ? (bool)json[key] : def;
		}
		
		public static float ReadFloat (JObject json, string key, float def)
		{
			return (json[key] != null) ? (float)(float)json[key] : def;
		}
	}
}
