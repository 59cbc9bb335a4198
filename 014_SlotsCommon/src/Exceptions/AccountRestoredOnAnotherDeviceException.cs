using System;

namespace Slots.Common.Exceptions
{
    public class AccountRestoredOnAnotherDeviceException : Exception
    {
        public AccountRestoredOnAnotherDeviceException() : base("The account was restored on another device")
        {
        }
    }
}
