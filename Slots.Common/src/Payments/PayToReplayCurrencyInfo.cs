/*
 * A cost kind that adds nothing to CurrencyInfoBase.
 */
using Slots.Common.Lobby.Model.Payments;

namespace Slots.Common.Payments
{
    public class PayToReplayCurrencyInfo : CurrencyInfoBase
    {
    }
}
