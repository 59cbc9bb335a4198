/*
 * Internal API error that LanmezaApi raises when a request fails with WebException or
 * HttpRequestException.
 */
using System;

namespace Lanmeza.Common.Exceptions
{
	internal class LanmezaNoInternetException : LanmezaApiException
	{
		public LanmezaNoInternetException(string msg) : base(msg)
		{
		}

		public LanmezaNoInternetException(Exception ex) : base(ex)
		{
		}
	}
}
