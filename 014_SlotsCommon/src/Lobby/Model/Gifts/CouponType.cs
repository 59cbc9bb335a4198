namespace Slots.Common.Lobby.Model.Gifts
{
    public enum CouponType
    {
        Cash,
        FreeSpins,
        Chips,
        MysteryGift,
        Mini_Games,
        InvitationFreeSpins,
        Free,
        Granted,
        FreeSpin,
        Coin
    }
}
