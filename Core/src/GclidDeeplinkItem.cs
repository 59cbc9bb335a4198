/*
 * A queued link carrying a referrer and a product, both stored as given.
 */
namespace Core
{
    public class GclidDeeplinkItem : DeepLinkItem
    {
        public GclidDeeplinkItem(string referrer, string product)
        {
            Referrer = referrer;
            Product = product;
        }

        public string Referrer { get; private set; }

        public string Product { get; private set; }
    }
}
