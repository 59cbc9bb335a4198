/*
 * Social network profile. DeviceSocialNetworkService builds it with only Id and FirstName, and
 * uses GetFullName to name the friends it lists.
 */
namespace Slots.Common.Authentication.SocialNetwork
{
    public class SocialNetworkUserInfo
    {
        public string Id { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string Country { get; set; }
        public int GameFriendsCount { get; set; }
        public string Email { get; set; }

        public string GetFistName()
        {
            return FirstName;
        }

        public string GetFullName()
        {
            // With LastName null or empty it returns "First"; otherwise it returns "First Last",
            // with a single space that SocialNetworkFriend.GetFistName splits on.
            return string.IsNullOrEmpty(LastName) ? FirstName : FirstName + " " + LastName;
        }
    }
}
