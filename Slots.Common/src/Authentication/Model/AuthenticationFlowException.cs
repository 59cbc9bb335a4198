/*
 * Exception raised when the authentication flow fails, carrying only a message.
 */
using System;

namespace Slots.Common.Authentication.Model
{
    public class AuthenticationFlowException : Exception
    {
        public AuthenticationFlowException(string message) : base(message)
        {
        }
    }
}
