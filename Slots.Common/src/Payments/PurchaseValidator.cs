using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using Slots.Common.Network;
using XLog;

namespace Slots.Common.Payments
{
    /// <summary>
    /// Posts the store's verification data to the store's payment callback on the game server; the
    /// purchase is genuine only when the server accepts it.
    /// </summary>
    public class PurchaseValidator : IPurchaseValidator
    {
        private static readonly Logger Log = LogManager.Default.GetLogger(typeof(PurchaseValidator).Name);

        private readonly IUriResolver _uriResolver;

        public PurchaseValidator(IUriResolver uriResolver)
        {
            _uriResolver = uriResolver;
        }

        public async Task<bool> Validate(PaymentInfo paymentInfo, KeyValuePair<string, string>[] verificationData)
        {
            var fields = verificationData.ToList();
            fields.Add(new KeyValuePair<string, string>("user_db_id", paymentInfo.UserDbId.ToString(CultureInfo.InvariantCulture)));
            fields.Add(new KeyValuePair<string, string>("product_name", paymentInfo.ProductName));

            try
            {
                using (var client = new HttpClientFactory().Create())
                using (var content = new FormUrlEncodedContent(fields))
                using (var response = await client.PostAsync(_uriResolver.GetPaymentCallbackUri(), content))
                {
                    // Read as the game server's other replies: the purchase is accepted with code 0.
                    var reply = (GameServerReply<object>)new DtoFormatter().Deserialize(typeof(GameServerReply<object>), await response.Content.ReadAsStringAsync());
                    return reply != null && reply.errorCode == 0;
                }
            }
            catch (Exception e)
            {
                Log.Warn(string.Format("Purchase {0} was not validated", paymentInfo.TransactionId), e);
                return false;
            }
        }
    }
}
