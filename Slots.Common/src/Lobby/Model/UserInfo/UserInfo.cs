using System.Collections.Generic;
using Newtonsoft.Json.Linq;
using Slots.Common.Lobby.Model.Bonus.MGAP;

namespace Slots.Common.Lobby.Model.UserInfo
{
    public class UserInfo
    {
        public string userFirstName { get; set; }
        public long timeTillNextDailyBonus { get; set; }
        public int dailyBonusCounter { get; set; }
        public int dailyBonusMultiplier { get; set; }
        public MgapInfo mgapInfo { get; set; }
        public Dictionary<string, JObject> features { get; set; }

        /// <summary>
        /// The user's feature of type T, kept under the type's name; null when the user has none.
        /// </summary>
        public T GetFeature<T>() where T : class
        {
            JObject feature;
            if (features == null || !features.TryGetValue(typeof(T).Name, out feature) || feature == null)
            {
                return null;
            }
            return feature.ToObject<T>();
        }
    }
}
