/*
 * Carries one MgapInfo, set in the constructor; the setter is private, so outside code can only
 * read it.
 */
using Slots.Common.Lobby.Model.Bonus.MGAP;

namespace Slots.Common.Analytics.EventStreaming
{
    public class CoinsPurchasedEvent
    {
        public CoinsPurchasedEvent(MgapInfo mgapInfo)
        {
            MGAPInfo = mgapInfo;
        }

        public MgapInfo MGAPInfo { get; private set; }
    }
}
