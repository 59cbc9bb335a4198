/*
 * A queued link carrying one gift token, stored as given.
 */
namespace Core
{
    public class GiftDeeplinkItem : DeepLinkItem
    {
        public GiftDeeplinkItem(string token)
        {
            Token = token;
        }

        public string Token { get; private set; }
    }
}
