namespace Slots.Common
{
    /// <summary>
    /// The balance as the server last reported it (the session's coins may run ahead of it while
    /// wins are shown).
    /// </summary>
    public class ServerBalance
    {
        public long Balance { get; set; }
    }
}
