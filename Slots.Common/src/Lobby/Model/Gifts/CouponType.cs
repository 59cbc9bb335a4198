namespace Slots.Common.Lobby.Model.Gifts
{
    /// <summary>
    /// Gift types by wire id. The senders name a coin gift Free or Coin and a free spins gift
    /// Granted or FreeSpin; the receiver's GiftManager shows Chips, MysteryGift and Mini_Games and
    /// GiftSubStage credits a friend's coin gift as Cash: the names of one gift share its id.
    /// </summary>
    public enum CouponType
    {
        Cash,
        FreeSpins,
        MysteryGift,
        InvitationFreeSpins,
        Chips = Cash,
        Free = Cash,
        Coin = Cash,
        Mini_Games = FreeSpins,
        Granted = FreeSpins,
        FreeSpin = FreeSpins
    }
}
