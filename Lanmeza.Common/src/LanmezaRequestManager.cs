/*
 * Sits over LanmezaApi, holding the session token, caching profile and contact data and driving
 * background activity reports. The token and client live in static fields shared by all instances;
 * Update or Authenticate sets them, and every request reads them. GetMe and GetContacts call the
 * API only when their five-minute ApiRequestTimer is idle and return the cached copy otherwise.
 * Both record photo ids that GetUserAvatarUri turns into image URLs. GetMe must run before
 * GetContacts for the current user to be removed from the contacts.
 */
using System;
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using XLog;
using Lanmeza.Common.Api;
using Lanmeza.Common.Api.Response;
using Lanmeza.Common.Exceptions;
using Lanmeza.Common.Infrastructure;
using Lanmeza.Common.Model;
using Lanmeza.Common.Types;

namespace Lanmeza.Common
{
	public class LanmezaRequestManager : ILanmezaRequestManager
	{
		private readonly IAppToLanmezaCommunicator _appToLanmezaCommunicator;
		private readonly LanmezaApi _lanmezaApi;
		private string _userId;
		private LanmezaContact[] _cachedContacts;
		private LanmezaUserResponse _userProfile;
		private static LanmezaClient _lanmezaClient;
		private int _requestCounter;

		private readonly ConcurrentDictionary<string, string> _userPhotoIdMap = new ConcurrentDictionary<string, string>();

		/// <summary>
		/// Periods are in minutes: reports every 10, and cache lifetimes of 5.
		/// </summary>
		private readonly ReportingActivityTimer _userActivityTimer = new ReportingActivityTimer(10);
		private readonly ApiRequestTimer _getContactsTimer = new ApiRequestTimer(5);
		private readonly ApiRequestTimer _getProfileTimer = new ApiRequestTimer(5);
		private static readonly Logger Log = LogManager.Default.GetLogger(typeof(LanmezaRequestManager).Name);
		private static string _accessToken = string.Empty;
		private static readonly object _locker = new object();

		public string AccessToken
		{
			get { return _accessToken; }
		}

		public NetworkState State
		{
			// Returns Opened for any non-empty token and NotExist otherwise; Closed is never
			// returned.
			get
			{
				if (!string.IsNullOrEmpty(_accessToken))
				{
					return NetworkState.Opened;
				}
				return NetworkState.NotExist;
			}
		}

		public LanmezaRequestManager(IAppToLanmezaCommunicator appToLanmezaCommunicator)
		{
			_appToLanmezaCommunicator = appToLanmezaCommunicator;
			_lanmezaApi = new LanmezaApi();
		}

		public async Task Authenticate()
		{
			_accessToken = await _appToLanmezaCommunicator.AuthenticateAsync(_lanmezaClient);
		}

		public async Task<LanmezaUserResponse> GetMe()
		{
			// Logout clears the profile, so the next call fetches again even inside the cooldown.
			if (_getProfileTimer.IsWait && _userProfile != null)
			{
				return _userProfile;
			}
			var profile = await _lanmezaApi.GetMe(_accessToken);
			// The cooldown starts only after a successful fetch, so after an API error the next
			// call can retry.
			_getProfileTimer.Start();
			_userProfile = profile;
			_userPhotoIdMap[profile.Id] = profile.Photo;
			_userId = profile.Id;
			return profile;
		}

		public bool IsNoInternetException(Exception ex)
		{
			return ex is WebException || ex is HttpRequestException;
		}

		public void Logout()
		{
			_getContactsTimer.Stop();
			_getProfileTimer.Stop();
			_userActivityTimer.Stop();
			_accessToken = string.Empty;
			_userProfile = null;
		}

		public async Task<LanmezaContact[]> GetContacts()
		{
			if (_getContactsTimer.IsWait)
			{
				return _cachedContacts;
			}
			var response = await _lanmezaApi.GetContacts(_accessToken);
			_getContactsTimer.Start();
			
			// Without an earlier GetMe, _userId is empty and the current user stays in the list.
			if(!string.IsNullOrEmpty(_userId))
			{
				LanmezaContact me;
				response.AppAddressBook.TryGetValue(_userId, out me);
				if (me != null)
				{
					//remove app user
					response.AppAddressBook.Remove(_userId);
				}
			}
			// Keys and Values of one unchanged Dictionary enumerate in matching order, so ids[i]
			// is the key of contacts[i].
			var contacts = response.AppAddressBook.Values.ToArray();
			var ids = response.AppAddressBook.Keys.ToArray();
			for (int i = 0; i < contacts.Length; i++)
			{
				var userId = ids[i];
				contacts[i].Id = userId;
				_userPhotoIdMap[userId] = contacts[i].Photo;
			}
			_cachedContacts = contacts.OrderBy(c => c.Name).ToArray();
			return _cachedContacts;
		}

		public async Task<LanmezaContact[]> GetInvitableFriends(IList<string> invitedFriends)
		{
			var friends = await GetContacts();
			// A null invitedFriends lets every contact through the first filter, since ?. gives
			// null and ?? true applies.
			return friends.Where(c => !invitedFriends?.Contains(c.Id) ?? true).Where(c => !c.Has).ToArray();
		}

		public async Task SendMessages(string[] userIds, LanmezaMessageType messageType, string description, string caption, string image, string action = "")
		{
			// Sends run in parallel, each with its own sequence number; WhenAll waits for all of
			// them before rethrowing a failure.
			var tasks = new Task[userIds.Length];
			for (int i = 0; i < userIds.Length; i++)
			{
				tasks[i] = _lanmezaApi.SendMessage(_accessToken, userIds[i], messageType, GenerateUniqueSequence(), description, caption, image, action);
			}
			await Task.WhenAll(tasks);
		}

		public string GetUserAvatarUri(string userSnId, int width, int height)
		{
			string photoId;
			if (string.IsNullOrEmpty(userSnId) || !_userPhotoIdMap.TryGetValue(userSnId, out photoId) || string.IsNullOrEmpty(photoId) || string.IsNullOrWhiteSpace(photoId))
			{
				return string.Empty;
			}
			return string.Format("https://share.api.lanmeza.com/1/photo_download?&object_id={0}&filetype=JPG", photoId);
		}

		public void StartReportingUserActivity(string userId, int appInLanmezaId)
		{
			// The lambda reads the static token at each tick, so later Update or Logout calls
			// affect the reports that follow.
			_userActivityTimer.ReStart(() => _lanmezaApi.ReportUserActivity(_accessToken, userId, appInLanmezaId));
		}

		public void Update(LanmezaClient client)
		{
			_lanmezaClient = client;
			_accessToken = client.AccessToken;
			if (!string.IsNullOrEmpty(_accessToken))
			{
				Log.Info("Lanmeza Authentication accessToken received");
			}
		}

		public bool IsLogged()
		{
			return State == NetworkState.Opened;
		}

		public void UserActivityReportingEnable(bool enable)
		{
			// Disabling only skips the call; the loop keeps ticking, so re-enabling resumes
			// reports at the next tick.
			_userActivityTimer.IsActive = enable;
		}

		private long GenerateUniqueSequence()
		{
			lock (_locker)
			{
				_requestCounter++;
				// The time as Hmmss followed by the counter: at 9:05:07 with counter 12 this gives
				// 9050712.
				return long.Parse(string.Format("{0}{1:0}", DateTime.Now.ToString("Hmmss"), _requestCounter));
			}
		}
	}
}
