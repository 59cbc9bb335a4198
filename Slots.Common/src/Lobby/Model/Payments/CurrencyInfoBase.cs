/*
 * Base of the offer types, holding the cost.
 */
namespace Slots.Common.Lobby.Model.Payments
{
    public class CurrencyInfoBase
    {
        public double cost { get; set; }
    }
}
