/*
 * Exception for failing social network operations. DeviceSocialNetworkService raises it for posts,
 * gifts and invites made before a sign-in.
 */
using System;

namespace Slots.Common.Analytics
{
    public class SocialNetworkException : Exception
    {
        public SocialNetworkException(string message) : base(message)
        {
        }

        public SocialNetworkException(string message, Exception inner) : base(message, inner)
        {
        }
    }
}
