using System;

namespace Lanmeza.Common.Exceptions
{
	/// <summary>
	/// Thrown by LanmezaAuthenticationParser when the authentication response is rejected.
	/// </summary>
	public class LanmezaAuthException : LanmezaApiException
	{
		public LanmezaAuthException(string msg) : base(msg)
		{
		}

		public LanmezaAuthException(Exception ex) : base(ex)
		{
		}
	}
}
