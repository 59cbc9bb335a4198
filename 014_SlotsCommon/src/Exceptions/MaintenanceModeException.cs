using System;

namespace Slots.Common.Exceptions
{
    public class MaintenanceModeException : Exception
    {
        public MaintenanceModeException() : base("The server is in maintenance mode")
        {
        }
    }
}
