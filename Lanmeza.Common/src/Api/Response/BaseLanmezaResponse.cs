/*
 * Base for every parsed API reply; status holds an ApiResponseStatus code, and 0 means success.
 */
namespace Lanmeza.Common.Api.Response
{
	public class BaseLanmezaResponse
	{
		public int status;
	}
}
