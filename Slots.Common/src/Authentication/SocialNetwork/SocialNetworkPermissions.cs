namespace Slots.Common.Authentication.SocialNetwork
{
    /// <summary>
    /// The names under which the social network knows its permissions, and its limits.
    /// </summary>
    public class SocialNetworkPermissions
    {
        /// <summary>
        /// The permission to read the player's friend list.
        /// </summary>
        public string Friends { get; set; }

        /// <summary>
        /// The most receivers one request (invite, gift) may name.
        /// </summary>
        public int LimitForBatch { get; set; }
    }
}
