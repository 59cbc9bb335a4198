using System.Collections.Generic;
using Newtonsoft.Json.Linq;

namespace Slots.Common.Plugin.Model
{
    public class BonusLevelResponse
    {
        private List<object> _userChoices;
        private List<object> _additionalIcons;
        private Dictionary<string, object> _additionalValues;
        private List<List<object>> _savedDataByLevels;
        private List<dynamic> _zIcons;

        public List<int> icons { get; set; }
        public int userSelection { get; set; }
        public double amount { get; set; }
        public List<int> values { get; set; }
        public double levelAmount { get; set; }
        public long totalWin { get; set; }

        /// <summary>
        /// Read both as Icon objects and through dynamic member access.
        /// </summary>
        public List<dynamic> zIcons
        {
            get { return _zIcons; }
            set
            {
                if (value != null)
                {
                    for (var i = 0; i < value.Count; i++)
                    {
                        var icon = value[i] as JObject;
                        if (icon != null)
                        {
                            value[i] = icon.ToObject<Icon>();
                        }
                    }
                }
                _zIcons = value;
            }
        }

        public double totalbet { get; set; }
        public int multiplayer { get; set; }
        public double initialBet { get; set; }
        public bool isWinning { get; set; }
        public string bonusState { get; set; }

        public List<object> userChoices
        {
            get { return _userChoices; }
            set { _userChoices = WireValues.Normalize(value); }
        }

        public List<object> additionalIcons
        {
            get { return _additionalIcons; }
            set { _additionalIcons = WireValues.Normalize(value); }
        }

        public Dictionary<string, object> additionalValues
        {
            get { return _additionalValues; }
            set
            {
                if (value != null)
                {
                    foreach (var key in new List<string>(value.Keys))
                    {
                        value[key] = WireValues.Normalize(value[key]);
                    }
                }
                _additionalValues = value;
            }
        }

        public double jackpot { get; set; }
        public int bonusMaxLevel { get; set; }
        public int bonusLevel { get; set; }
        public int bonusRound { get; set; }
        public int failsCount { get; set; }
        public int bonusFinishType { get; set; }

        public List<List<object>> savedDataByLevels
        {
            get { return _savedDataByLevels; }
            set
            {
                if (value != null)
                {
                    value.ForEach(level => WireValues.Normalize(level));
                }
                _savedDataByLevels = value;
            }
        }

        public bool isLooped { get; set; }
        public double bonusWinSum { get; set; }
        public int winningSet { get; set; }

        /// <summary>
        /// The additional value under the key, converted to T; the default when the key is absent.
        /// </summary>
        public T GetAdditionalValue<T>(string key, T defaultValue = default(T))
        {
            object value;
            if (additionalValues == null || !additionalValues.TryGetValue(key, out value) || value == null)
            {
                return defaultValue;
            }
            return JToken.FromObject(value).ToObject<T>();
        }

        /// <summary>
        /// The additional value under the key read as a list of T; null when the key is absent.
        /// </summary>
        public List<T> GetAdditionalValueList<T>(string key)
        {
            return GetAdditionalValue<List<T>>(key, null);
        }

        /// <summary>
        /// Run on a restored state before its icons, values and additional values are read: a
        /// state saved with no additional values gets an empty set, since the callers look keys up
        /// in it directly.
        /// </summary>
        public void GameRestoreHack()
        {
            if (additionalValues == null)
            {
                additionalValues = new Dictionary<string, object>();
            }
        }
    }
}
