namespace Core.Network
{
    public enum NetworkConnection
    {
        None,
        WiFi,
        Cellular
    }
}
