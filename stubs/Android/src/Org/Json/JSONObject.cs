// A plain stand-in of the Android API (no Android runs here): org.json's object over parsed JSON.
using System.Text.Json.Nodes;

namespace Org.Json
{
    public class JSONObject : Java.Lang.Object
    {
        private readonly JsonObject _json;

        public JSONObject(string json)
        {
            // Malformed text throws System.Text.Json's JsonException, not Android's JSONException.
            _json = JsonNode.Parse(json) as JsonObject;
            if (_json == null)
            {
                throw new JSONException("Value " + json + " cannot be converted to JSONObject");
            }
        }

        private JSONObject(JsonObject json)
        {
            _json = json;
        }

        private JsonNode Get(string name)
        {
            var value = _json[name];
            if (value == null)
            {
                throw new JSONException("No value for " + name);
            }
            return value;
        }

        public JSONObject GetJSONObject(string name)
        {
            var value = Get(name) as JsonObject;
            if (value == null)
            {
                throw new JSONException("Value at " + name + " is not a JSONObject");
            }
            return new JSONObject(value);
        }

        public int GetInt(string name)
        {
            var value = Get(name);
            try
            {
                return (int)value.GetValue<double>();
            }
            catch (System.Exception)
            {
                int parsed;
                // Android also accepts decimal strings such as "12.5" (giving 12); here they
                // throw.
                if (int.TryParse(value.ToString(), out parsed))
                {
                    return parsed;
                }
                throw new JSONException("Value at " + name + " is not an int");
            }
        }

        public override string ToString()
        {
            return _json.ToJsonString();
        }
    }
}
