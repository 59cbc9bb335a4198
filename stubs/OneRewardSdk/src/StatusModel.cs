// A plain stand-in of the Java side of the Galsazo reward SDK (com.galsazo.one.reward.models.StatusModel;
// no registry serves it), given to its binding by the JNI stand-in: the player's status in the rewards
// server's record.
using System.Text.Json.Nodes;
using Android.Runtime;

namespace OneRewardSdk
{
    public class StatusModel : JavaInstance
    {
        private readonly JsonObject _status;

        public StatusModel(JsonObject status)
        {
            _status = status;
        }

        [Register("getStatusId", "()I", "")]
        public int GetStatusId()
        {
            return (int)_status["statusId"];
        }

        [Register("getTrAccountId", "()Ljava/lang/String;", "")]
        public string GetTrAccountId()
        {
            return (string)_status["trAccountId"];
        }
    }
}
