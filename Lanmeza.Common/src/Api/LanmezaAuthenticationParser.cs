/*
 * Pulls the access token out of the query-style string returned by Lanmeza authentication.
 * GetToken unescapes the string, requires authorized to be 0 or 1, then reads token, throwing
 * LanmezaAuthException on either failure.
 */
using System;
using System.Collections.Generic;
using XLog;
using Lanmeza.Common.Exceptions;

namespace Lanmeza.Common.Api
{
	public class LanmezaAuthenticationParser
	{
		private static readonly Logger Log = LogManager.Default.GetLogger(typeof (LanmezaAuthenticationParser).Name);

		public static string GetToken(string data)
		{
			// Unescaping comes first, so an encoded & inside a value acts as a separator.
			data = Uri.UnescapeDataString(data);
			ValidateAuthentication(data);
			return GetInternalToken(data);
		}

		private static string GetInternalToken(string data)
		{
			var token = GetValueByKey(data, "token");
			if (string.IsNullOrEmpty(token) || token.Contains("null"))
			{
				var msg = string.Format("lanmeza authentication is cancelled by user, response: {0}", data);
				Log.Error(msg);
				throw new LanmezaAuthException(msg);
			}
			Log.Info("Lanmeza Authentication accessToken received");
			return token;
		}

		private static void ValidateAuthentication(string data)
		{
			var code = GetValueByKey(data, "authorized");
			if (code != "0" && code != "1")
			{
				var msg = string.Format("lanmeza authentication failed, authorized error code: {0}, content: {1}", code, data);
				Log.Error(msg);
				throw new LanmezaAuthException(msg);
			}
		}

		private static string GetValueByKey(string data, string key)
		{
			key += "=";
			// Matches the first occurrence anywhere and ignores case, so "token=" would also match
			// inside "mytoken=".
			var start = data.IndexOf(key, StringComparison.OrdinalIgnoreCase);
			if (start < 0)
			{
				return string.Empty;
			}
			var index = start + key.Length;
			var str = data.Substring(index);
			var constructString = new List<char>();
			// Reads up to the next & or the end of the string, e.g. "authorized=1&token=ab" gives
			// "ab" for token.
			for (var i = 0; i < str.Length; i++)
			{
				if (str[i].Equals('&'))
				{
					break;
				}
				constructString.Add(str[i]);
			}
			return new string(constructString.ToArray());
		}
	}
}
