namespace Core.Http
{
    /// <summary>
    /// Where a request's data goes: the message body or the URI's query string.
    /// </summary>
    public enum RequestPlacement
    {
        Body,
        QueryString
    }
}
