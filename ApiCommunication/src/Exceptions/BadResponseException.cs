/*
 * ApiResponseException whose message is the whole text given; Uri and ErrorCode stay unset.
 */
namespace ApiCommunication.Exceptions
{
	public class BadResponseException : ApiResponseException
	{
        public BadResponseException(string responseString) : base(responseString)
        {
        }
	}
}
