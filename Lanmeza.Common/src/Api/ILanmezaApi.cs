/*
 * Declares the token-based Lanmeza API calls that LanmezaApi implements; each takes the access
 * token first, and ReportUserActivity alone returns nothing to await.
 */
using System.Threading.Tasks;
using Lanmeza.Common.Api.Response;
using Lanmeza.Common.Types;

namespace Lanmeza.Common.Api
{
	public interface ILanmezaApi
	{
		Task<LanmezaUserResponse> GetMe(string accessToken);
		Task<LanmezaAddressBookResponse> GetContacts(string accessToken);
		void ReportUserActivity(string accessToken, string userId, int appId);
		Task SendMessage(string accessToken, string userId, LanmezaMessageType messageType, long uniqIdentificator, string description, string caption, string image, string action = "");
	}
}
