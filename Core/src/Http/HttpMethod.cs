/*
 * The two request methods that HttpService maps onto System.Net.Http methods.
 */
namespace Core.Http
{
    public enum HttpMethod
    {
        Get,
        Post
    }
}
