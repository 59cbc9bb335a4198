using System.Collections.Generic;
using System.Threading.Tasks;

namespace Slots.Common.Payments
{
    /// <summary>
    /// Asks the game server whether a store purchase is genuine, from the store's verification data.
    /// </summary>
    public interface IPurchaseValidator
    {
        Task<bool> Validate(PaymentInfo paymentInfo, KeyValuePair<string, string>[] verificationData);
    }
}
