using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace Slots.Common.Lobby.Model.Payments
{
    public class PaymentPage
    {
        public string BackgroundUrl { get; set; }
        public string NewBackgroundUrl { get; set; }
        public string RadioUrl { get; set; }
        public double trsMultiplier { get; set; }
        public List<JObject> currencyInfos { get; set; }

        /// <summary>
        /// The page's offers read as T; every offer on a page is of the page's one kind.
        /// </summary>
        public List<T> GetCurrencyInfos<T>() where T : CurrencyInfoBase
        {
            if (currencyInfos == null)
            {
                return null;
            }
            return currencyInfos.Select(info => info.ToObject<T>()).ToList();
        }
    }
}
