namespace Core.Network
{
    public enum NetworkConnection
    {
        None,
        WiFi,
        Cellular,
        // The Android connection manager's name for WiFi.
        Wifi = WiFi
    }
}
