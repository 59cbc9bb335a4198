using EventStreaming;

namespace Slots.Common.Analytics
{
    public class SocialNetworkEvent : ESEventBase
    {
        public string social_event;
        public string social_info;

        public SocialNetworkEvent(SocialNetEvents socialEvent) : base("social_network")
        {
            social_event = socialEvent.ToString();
        }

        /// <summary>
        /// Adds the free-text detail of the event; returns the event for posting.
        /// </summary>
        public SocialNetworkEvent info(string info)
        {
            social_info = info;
            return this;
        }
    }
}
