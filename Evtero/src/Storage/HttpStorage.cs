/*
 * Reads assets over HTTP by resolving each path, prefixed with RootDirectory, against BaseUrl, and
 * blocks on the async HttpClient calls. The shared client has no timeout of its own; each request
 * instead gets a CancellationTokenSource that cancels after Timeout seconds. OpenStream downloads
 * the whole body into a MemoryStream and turns any failure into null, while StreamExists sends a
 * HEAD request and turns failure into false. Listing entries is not supported.
 */
using System;
using System.IO;
using System.Net.Http;
using System.Threading;

namespace Evtero.Storage
{
	public class HttpStorage : IFileStorage, IStorage, IDisposable
	{
		private readonly HttpClient _client;

		public string RootDirectory { get; set; }

		public string BaseUrl { get; set; }

		public double Timeout { get; set; }

		public HttpStorage()
			: this(string.Empty, 5.0)
		{
		}

		public HttpStorage(string baseUrl, double timeout)
		{
			BaseUrl = baseUrl;
			Timeout = timeout;
			RootDirectory = string.Empty;
			_client = new HttpClient();
			// With the client left unbounded, the per-request token controls timing, so a change
			// to Timeout applies from the next call.
			_client.Timeout = System.Threading.Timeout.InfiniteTimeSpan;
		}

		public Stream OpenStream(string assetPath)
		{
			try
			{
				Uri requestUri = CreateUri(assetPath);
				using (CancellationTokenSource cts = new CancellationTokenSource(TimeSpan.FromSeconds(Timeout)))
				using (HttpResponseMessage response = _client.GetAsync(requestUri, HttpCompletionOption.ResponseHeadersRead, cts.Token).Result)
				{
					response.EnsureSuccessStatusCode();
					using (Stream source = response.Content.ReadAsStreamAsync().Result)
					{
						// Copying into memory lets the response and its stream be disposed before
						// returning; the caller owns the returned stream, which is positioned at
						// 0.
						MemoryStream memoryStream = new MemoryStream();
						source.CopyTo(memoryStream);
						memoryStream.Position = 0;
						return memoryStream;
					}
				}
			}
			catch (Exception)
			{
				return null;
			}
		}

		public bool StreamExists(string name)
		{
			// CreateUri runs before the try, so a malformed path or BaseUrl throws here rather
			// than yielding false.
			Uri requestUri = CreateUri(name);
			try
			{
				using (CancellationTokenSource cts = new CancellationTokenSource(TimeSpan.FromSeconds(Timeout)))
				using (HttpResponseMessage httpResponseMessage = _client.SendAsync(new HttpRequestMessage(HttpMethod.Head, requestUri), cts.Token).Result)
				{
					return httpResponseMessage.IsSuccessStatusCode;
				}
			}
			catch
			{
				return false;
			}
		}

		public string GetDirectoryName(string path)
		{
			return Path.GetDirectoryName(path);
		}

		public string GetAssetName(string path)
		{
			return Path.GetFileName(path);
		}

		public string CombinePath(string path1, string path2)
		{
			return Path.Combine(path1, path2);
		}

		public void Dispose()
		{
			_client.Dispose();
		}

		public IFileStorage CreateSubStorage(string directory)
		{
			return new HttpStorage(BaseUrl, Timeout)
			{
				RootDirectory = Path.Combine(RootDirectory, directory)
			};
		}

		public StorageEntry[] GetEntries()
		{
			throw new NotSupportedException();
		}

		private Uri CreateUri(string assetPath)
		{
			string relativeUri = Path.Combine(RootDirectory, assetPath);
			return new Uri(new Uri(BaseUrl), new Uri(relativeUri, UriKind.Relative));
		}
	}
}
