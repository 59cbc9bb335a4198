/*
 * Queues deep-link items parsed from app links and later hands them to a caller-supplied
 * processor, re-queuing any it reports unhandled so they are retried on the next ProcessLinks
 * call.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using Core;
using Slots.Common;

namespace BrivaRix.Common
{
	public class DeeplinkingService
	{
		const string QUERY_KEY = "target_url=";
		const string TOKEN_PARAM_NAME = "coupon_token";
		const string REFERRER_NAME = "referrer";
		const string PRODUCT_NAME = "product";

		private readonly Queue<DeepLinkItem> _links = new Queue<DeepLinkItem>();
		/// <summary>
		/// Serializes concurrent ProcessLinks calls.
		/// </summary>
		private readonly SemaphoreSlim _semaphoreSlim = new SemaphoreSlim(1);

		public DeeplinkingService()
		{
		}

		public void AppendLink(string url)
		{
			var queryString = ParseQueryString(url);

			// A link carrying both a coupon token and a referrer queues two items, the gift item
			// first.
			if(queryString.Keys.Contains(TOKEN_PARAM_NAME))
			{
				_links.Enqueue(new GiftDeeplinkItem(queryString[TOKEN_PARAM_NAME]));
			}
			if(queryString.Keys.Contains(REFERRER_NAME))
			{
				// product stays null when the link has no product parameter.
				string product = null;
			    queryString.TryGetValue(PRODUCT_NAME, out product);
				_links.Enqueue( new GclidDeeplinkItem( queryString[REFERRER_NAME], product ) );
			}
		}

		public async void ProcessLinks(Func<DeepLinkItem, Task<bool>> processor)
		{
			await _semaphoreSlim.WaitAsync();
			try
			{
				var unhandled = new List<DeepLinkItem>();

				while (_links.Count > 0)
				{
					var item = _links.Dequeue();
					var handled = await processor(item);

					if (!handled)
					{
						unhandled.Add(item);
					}
				}

				foreach (var deepLink in unhandled)
				{
					_links.Enqueue(deepLink);
				}
			}
			catch (AppException)
			{
			}
			finally
			{
				_semaphoreSlim.Release();
			}
		}

		private static Regex _fbUrlRegex = new Regex("fb\\d+://authorize");
		private static Regex _redirectorUrlRegex = new Regex(@"brivarix://");

		public static Dictionary<string, string> ParseQueryString(string url)
		{
			var result = new Dictionary<string, string>();

			// Only text after the last '?' is parsed; without a '?', the whole string is treated
			// as the query.
			if (url.Contains("?"))
			{
				url = url.Substring(url.LastIndexOf('?') + 1);
			}

			foreach (var keyValuePair in Regex.Split(url, "&"))
			{
				// Example: "a=1&b&c=x=y" gives a="1", b="" and c="", since c splits into three
				// parts; a repeated key makes Add throw.
				var keyValue = Regex.Split(keyValuePair, "=").Select(Uri.UnescapeDataString).ToArray();
				if (keyValue.Length == 2)
				{
					result.Add(keyValue[0], keyValue[1]);
				}
				else
				{
					result.Add(keyValue[0], string.Empty);
				}
			}
			return result;
		}

		public static string HandleUrl(Uri url)
		{
			string result = null;

			var deeplink = Uri.UnescapeDataString(url.ToString());

			if (_fbUrlRegex.IsMatch(deeplink))
			{
				var i = deeplink.IndexOf(QUERY_KEY);
				if (i > -1)
				{
					i += QUERY_KEY.Length;
					if (i < deeplink.Length)
					{
						result = deeplink.Substring(i);
					}
				}
			}
			else if (_redirectorUrlRegex.IsMatch(deeplink))
			{
				result = deeplink;
			}

			return result;
		}
	}
}
