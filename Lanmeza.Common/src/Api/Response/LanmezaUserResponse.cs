/*
 * Profile reply from get_profile; the request manager records Id and Photo for building avatar
 * URLs.
 */
namespace Lanmeza.Common.Api.Response
{
	public class LanmezaUserResponse : BaseLanmezaResponse
	{
		public string Photo;
		public string Name;
		public string Id;
	}
}
