namespace Slots.Common.Lobby.Model.Payments
{
    public class CoinsCurrencyInfo : CurrencyInfoBase
    {
        public double quantity { get; set; }
        public double quantityWithDiscount { get; set; }
        public int discount { get; set; }
        public bool isDefault { get; set; }

        /// <summary>
        /// An offer can be sold only with a price and an amount of coins.
        /// </summary>
        public bool IsValid
        {
            get { return cost > 0 && quantity > 0; }
        }
    }
}
