/*
 * Raised for non-success statuses and rejected tokens; base of the auth and no-internet
 * exceptions.
 */
using System;

namespace Lanmeza.Common.Exceptions
{
	public class LanmezaApiException : LanmezaApplicationException
	{
		public LanmezaApiException(string message) : base(message)
		{
		}

		public LanmezaApiException(Exception ex) : base(ex)
		{
		}
	}
}
