using System;
using Evtero;

namespace Slots.Common.Authentication.SocialNetwork
{
    /// <summary>
    /// A friend on the social network; the avatar URI is built for whatever size the view asks.
    /// </summary>
    public class SocialNetworkFriend
    {
        private readonly Func<Size, string> _avatarUriFunc;

        public SocialNetworkFriend(Func<Size, string> avatarUriFunc)
        {
            _avatarUriFunc = avatarUriFunc;
        }

        public string Id { get; set; }

        /// <summary>
        /// The full name, first name first.
        /// </summary>
        public string Name { get; set; }

        public string GetAvatarUri(Size size)
        {
            return _avatarUriFunc(size);
        }

        public string GetFistName()
        {
            if (string.IsNullOrEmpty(Name))
            {
                return Name;
            }
            var space = Name.IndexOf(' ');
            return space > 0 ? Name.Substring(0, space) : Name;
        }
    }
}
