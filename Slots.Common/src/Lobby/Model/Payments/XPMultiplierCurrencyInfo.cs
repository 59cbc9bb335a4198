/*
 * Offer for an XP multiplier lasting the given minutes.
 */
namespace Slots.Common.Lobby.Model.Payments
{
    public class XPMultiplierCurrencyInfo : CurrencyInfoBase
    {
        public int durationInMinutes { get; set; }
    }
}
