/*
 * Adapts IClientHttpSettings to IHttpSettingsProvider by returning its CoreHttpSettings on every
 * call, without caching.
 */
using Core.Http;

namespace ApiCommunication.Http
{
    public class HttpSettingsProvider : IHttpSettingsProvider
    {
        private readonly IClientHttpSettings _settingsSource;

        public HttpSettingsProvider(IClientHttpSettings settingsSource)
        {
            _settingsSource = settingsSource;
        }

        public HttpSettings GetHttpSettings()
        {
            return _settingsSource.CoreHttpSettings;
        }
    }
}
