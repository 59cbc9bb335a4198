// A plain stand-in of the Java side of the Galsazo reward SDK (com.galsazo.one.reward.OneRewardResponseData;
// no registry serves it), given to its binding by the JNI stand-in: the player's record as the rewards
// server sent it, and the status in it.
using System.Text.Json.Nodes;
using Android.Runtime;
using Org.Json;

namespace OneRewardSdk
{
    public class OneRewardResponseData : JavaInstance
    {
        private readonly JSONObject _obj;
        private readonly StatusModel _status;

        public OneRewardResponseData(string record)
        {
            _obj = new JSONObject(record);
            var status = JsonNode.Parse(record)["status"] as JsonObject;
            _status = status != null ? new StatusModel(status) : null;
        }

        [Register("getStatus", "()Lcom/galsazo/one/reward/models/StatusModel;", "")]
        public StatusModel GetStatus()
        {
            return _status;
        }

        [Register("getObj", "()Lorg/json/JSONObject;", "")]
        public JSONObject GetObj()
        {
            return _obj;
        }
    }
}
