namespace Slots.Common.Network
{
    /// <summary>
    /// The game server's reply as it travels: an error code (0 on success) and the data.
    /// </summary>
    public class GameServerReply<T>
    {
        public long errorCode { get; set; }
        public T data { get; set; }
    }
}
