namespace Plugin.Common.Slot.Components
{
    using ReelsEngine.BaseGame.ReelNetAPI;

    /// <summary>
    /// Carries the spin response that RandomMultiplierPromoComponent reads when it runs.
    /// </summary>
    public class PromoSlotComponentMessage : BaseSlotComponentMessage
    {
        /// <summary>
        /// Gets or sets response of spin after that promo popup is shown.
        /// </summary>
        public SpinResponse Response { get; private set; }

        /// <summary>
        /// Constructor for PromoSlotComponentMessage.
        /// </summary>
        public PromoSlotComponentMessage(SpinResponse response)
        {
            Response = response;
        }        
    }
}
