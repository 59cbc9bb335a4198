// A plain stand-in of the Java side of the Galsazo reward SDK (com.galsazo.one.reward.OneRewardResponseData;
// no registry serves it), given to its binding by the JNI stand-in: the player's record as the rewards
// server sent it, the status and the exchange rate in it.
using System.Text.Json.Nodes;
using Android.Runtime;
using Org.Json;

namespace OneRewardSdk
{
    public class OneRewardResponseData : JavaInstance
    {
        private readonly JSONObject _obj;
        private readonly StatusModel _status;
        private readonly ExchangeRate _exchangeRate;

        public OneRewardResponseData(string record)
        {
            _obj = new JSONObject(record);
            var node = JsonNode.Parse(record);
            var status = node["status"] as JsonObject;
            _status = status != null ? new StatusModel(status) : null;
            var rate = node["exchangeRate"] as JsonObject;
            _exchangeRate = rate != null ? new ExchangeRate(rate) : null;
        }

        [Register("getStatus", "()Lcom/galsazo/one/reward/models/StatusModel;", "")]
        public StatusModel GetStatus()
        {
            return _status;
        }

        /// <summary>
        /// The SDK's OneReward hands it on.
        /// </summary>
        internal ExchangeRate ExchangeRate
        {
            get { return _exchangeRate; }
        }

        [Register("getObj", "()Lorg/json/JSONObject;", "")]
        public JSONObject GetObj()
        {
            return _obj;
        }
    }
}
