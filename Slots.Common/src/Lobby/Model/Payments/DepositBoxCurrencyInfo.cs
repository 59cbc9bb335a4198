/*
 * Deposit box offer, which needs only the cost.
 */
namespace Slots.Common.Lobby.Model.Payments
{
    public class DepositBoxCurrencyInfo : CurrencyInfoBase
    {
    }
}
