namespace Slots.Common
{
    /// <summary>
    /// The balance to show the player now; a slot may show less than the server's while a win is
    /// still being counted out.
    /// </summary>
    public class UserStatusMessage
    {
        public UserStatusMessage(long balance)
        {
            Balance = balance;
        }

        public long Balance { get; private set; }
    }
}
