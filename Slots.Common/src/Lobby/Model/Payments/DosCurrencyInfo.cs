/*
 * DOS offer, read with the same fields as a coin offer.
 */
namespace Slots.Common.Lobby.Model.Payments
{
    public class DosCurrencyInfo : CoinsCurrencyInfo
    {
    }
}
