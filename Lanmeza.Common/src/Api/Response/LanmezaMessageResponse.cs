/*
 * Reply to send_message, carrying a seq number alongside the status.
 */
namespace Lanmeza.Common.Api.Response
{
	public class LanmezaMessageResponse : BaseLanmezaResponse
	{
		public int seq;
	}
}
