/*
 * Offer to unlock a machine, naming its sub type id and name.
 */
namespace Slots.Common.Lobby.Model.Payments
{
    public class UnlockMachineCurrencyInfo : CurrencyInfoBase
    {
        public int gameSubTypeId { get; set; }
        public string machineName { get; set; }
    }
}
