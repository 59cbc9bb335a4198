using System.Collections.Generic;
using Lanmeza.Common.Api.Response;
using Lanmeza.Common.Exceptions;
using Lanmeza.Common.Model;
using Lanmeza.Common.Types;

namespace Lanmeza.Common
{
	public interface ILanmezaRequestManager
	{
		NetworkState State { get; }
		string AccessToken { get; }

		bool IsNoInternetException(System.Exception ex);
		System.Threading.Tasks.Task Authenticate();
		void Logout();

		System.Threading.Tasks.Task<LanmezaUserResponse> GetMe();

		/// <summary>
		/// Returns the contacts which are users of the app, without the current user, ordered by name
		/// </summary>
		System.Threading.Tasks.Task<LanmezaContact[]> GetContacts();

		System.Threading.Tasks.Task<LanmezaContact[]> GetInvitableFriends(IList<string> invitedFriends);

		/// <summary>
		/// Send message to each of the specified Lanmeza users.
		/// </summary>
		/// <param name="description">The text body of the message</param>
		/// <param name="caption">The caption/ title of the picture</param>
		/// <param name="image">The picture shown as part of the message</param>
		System.Threading.Tasks.Task SendMessages(string[] userId, LanmezaMessageType messageType, string description, string caption, string image, string action = "");

		/// <summary>
		/// width and height are accepted but have no effect on the returned link.
		/// </summary>
		string GetUserAvatarUri(string userSnId, int width, int height);

		/// <summary>
		/// Starts reporting user activity in the background at a fixed interval.
		/// </summary>
		void StartReportingUserActivity(string userId, int appInLanmezaId);

		void Update(LanmezaClient client);
		bool IsLogged();
		void UserActivityReportingEnable(bool enable);
	}

	/// <summary>
	/// State reports only NotExist or Opened, depending on whether a token is present.
	/// </summary>
	public enum NetworkState
	{
		NotExist = -1,
		Opened = 0,
		Closed = 1
	}
}
