/*
 * AppException built from a fixed message alone; its constructor takes no arguments.
 */
using Core;

namespace Slots.Common.Exceptions
{
    public class AccountRestoredOnAnotherDeviceException : AppException
    {
        public AccountRestoredOnAnotherDeviceException() : base("The account was restored on another device")
        {
        }
    }
}
