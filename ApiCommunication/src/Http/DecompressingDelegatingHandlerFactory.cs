/*
 * Factory that wraps each given inner handler in a CompressedHttpClientHandler sharing one
 * settings provider, so every created handler reads the same settings.
 */
using System.Net.Http;
using Core.Http;

namespace ApiCommunication.Http
{
	public class DecompressingDelegatingHandlerFactory : IDelegatingHandlerFactory
	{
		private readonly IHttpSettingsProvider _httpSettingsSource;

		public DecompressingDelegatingHandlerFactory(IHttpSettingsProvider httpSettingsSource)
		{
			_httpSettingsSource = httpSettingsSource;
		}

		public DelegatingHandler Create(HttpMessageHandler innerHandler)
		{
			return new CompressedHttpClientHandler(innerHandler, _httpSettingsSource);
		}
	}
}
