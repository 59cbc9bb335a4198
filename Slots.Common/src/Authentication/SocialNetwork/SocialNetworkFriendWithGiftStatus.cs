namespace Slots.Common.Authentication.SocialNetwork
{
    /// <summary>
    /// A friend who plays the game, with their level and whether a gift went to them today.
    /// </summary>
    public class SocialNetworkFriendWithGiftStatus
    {
        public SocialNetworkFriend Friend { get; set; }

        public bool HasReceivedGift { get; set; }

        public int Level { get; set; }
    }
}
