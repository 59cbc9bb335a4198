/*
 * Root of the library's exceptions; the wrapping constructor reuses the inner message and keeps
 * the exception as InnerException.
 */
using System;

namespace Lanmeza.Common.Exceptions
{
	public class LanmezaApplicationException : Exception
	{
		public LanmezaApplicationException(string message) : base(message)
		{
		}

		public LanmezaApplicationException(Exception ex) : base(ex.Message, ex)
		{
		}
	}
}
