using System;

namespace Slots.Common.Exceptions
{
    /// <summary>
    /// Raised instead of the original error when work fails because the game is shutting down.
    /// </summary>
    public class GameDisposedException : Exception
    {
        public GameDisposedException() : base("The game has been disposed")
        {
        }
    }
}
