/*
 * AppException whose parameterless constructor always passes the same fixed message.
 */
using Core;

namespace Slots.Common.Exceptions
{
    public class MaintenanceModeException : AppException
    {
        public MaintenanceModeException() : base("The server is in maintenance mode")
        {
        }
    }
}
