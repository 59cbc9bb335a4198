namespace Core.Http.Dev
{
    /// <summary>
    /// The limit on HTTP requests in flight: with concurrency off, at most the given count run at
    /// once. Registered by the app's HTTP module; nothing in the app asks it for a slot yet.
    /// </summary>
    public class HttpThrottler
    {
        private readonly bool _concurrentEnabled;
        private readonly int _maxConcurrentRequestsCount;

        public HttpThrottler(bool concurrentEnabled, int maxConcurrentRequestsCount)
        {
            _concurrentEnabled = concurrentEnabled;
            _maxConcurrentRequestsCount = maxConcurrentRequestsCount;
        }
    }
}
