/*
 * Raised when a response body cannot be parsed into a usable result; ApiRequestManager converts it
 * into a BadResponseException result.
 */
using System;
using Core;

namespace ApiCommunication.Exceptions
{
	public class InvalidResponseException : AppException
	{
	    public InvalidResponseException(string message) : base(message)
	    {
	    }

	    public InvalidResponseException(string message, Exception inner) : base(message, inner)
	    {
	    }
	}
}
