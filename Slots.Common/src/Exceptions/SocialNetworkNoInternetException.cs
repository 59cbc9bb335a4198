/*
 * Plain Exception carrying just the message its caller supplies.
 */
using System;

namespace Slots.Common.Exceptions
{
    public class SocialNetworkNoInternetException : Exception
    {
        public SocialNetworkNoInternetException(string message) : base(message)
        {
        }
    }
}
