/*
 * Posts JSON bodies to the Lanmeza web API and maps the replies onto response types. Each call
 * builds a dictionary of fields, usually starting with the token that CreatePostToken checks.
 * MakeRequestAsync then serializes it, posts it to BASE_API_URL plus a method name, parses the
 * reply and checks its status. Transport errors come out as LanmezaNoInternetException, other
 * failures as LanmezaApplicationException, and a non-zero status as LanmezaApiException.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;
using XLog;
using Lanmeza.Common.Api.Response;
using Lanmeza.Common.Exceptions;
using Lanmeza.Common.Types;

namespace Lanmeza.Common.Api
{
	public class LanmezaApi : ILanmezaApi
	{
		public const string AUTHENTICATE_PATH = "lanmeza://auth/?app-id={0}&scope={1}&identifier={2}";
		/// <summary>
		/// Static and writable, so assigning it redirects every later request; method names are
		/// appended directly, so it must end with a slash.
		/// </summary>
		public static string BASE_API_URL = "https://apps.lanmeza.com/viberapi/1/";
		public const string IMAGE_URL = "https://share.api.lanmeza.com/1/photo_download?&object_id={0}&filetype=JPG";

		private const string GET_PROFILE = "get_profile";
		private const string GET_CONTACTS = "get_contacts";
		private const string ON_ACTIVE_USER = "on_active_user";
		private const string SEND_MESSAGE = "send_message";
		private const string CONTENT_TYPE = "application/json";
		private const string TOKEN_TEMPLATE = "token";
		private static readonly Logger Log = LogManager.Default.GetLogger(typeof(LanmezaApi).Name);

		public Task<LanmezaUserResponse> GetMe(string accessToken)
		{
			var postData = CreatePostToken(accessToken);
			return MakeRequestAsync<LanmezaUserResponse>(GET_PROFILE, postData);
		}

		public Task<LanmezaAddressBookResponse> GetContacts(string accessToken)
		{
			var postData = CreatePostToken(accessToken);
			return MakeRequestAsync<LanmezaAddressBookResponse>(GET_CONTACTS, postData);
		}

		/// <summary>
		/// Reports user activity in the background; failures are only logged.
		/// </summary>
		public async void ReportUserActivity(string accessToken, string userId, int appId)
		{
			// Built directly instead of through CreatePostToken, so the token is not checked
			// before sending.
			var postData = new Dictionary<string, object>();
			postData[TOKEN_TEMPLATE] = accessToken;
			postData["user_id"] = userId;
			postData["app_id"] = appId;
			// The method is async void and cannot be awaited, so every failure ends here,
			// including those rethrown by MakeRequestAsync.
			try
			{
				await MakeRequestAsync<BaseLanmezaResponse>(ON_ACTIVE_USER, postData);
			}
			catch (Exception ex)
			{
				Log.Error("Error on call report user activity", ex);
			}
		}

		/// <summary>
		/// Send message to the specified Lanmeza user.
		/// </summary>
		/// <param name="userId">Lanmeza Id of the destination user</param>
		/// <param name="uniqIdentificator">Unique ID of the message</param>
		/// <param name="description">The text body of the message</param>
		/// <param name="caption">The caption/ title of the picture</param>
		/// <param name="image">The picture shown as part of the message</param>
		public async Task SendMessage(string accessToken, string userId, LanmezaMessageType messageType, long uniqIdentificator, string description, string caption, string image, string action = "")
		{
			var postData = CreatePostToken(accessToken);
			postData.Add("dest", userId);
			postData.Add("tag", "SummerCampaign#11");
			postData.Add("seq", uniqIdentificator);
			// With Json.NET's default settings the enum goes out as its number, e.g. Help as 2.
			postData.Add("type", messageType);
			var messageData = new Dictionary<string, string>
			{
				{"#txt", description},
				{"#img", image},
				{"#caption", caption}
			};
			// The default empty action leaves #action out of the message object.
			if (!string.IsNullOrEmpty(action))
			{
				messageData.Add("#action", action);
			}
			postData.Add("message", messageData);
			await MakeRequestAsync<LanmezaMessageResponse>(SEND_MESSAGE, postData);
		}

		private async Task<T> MakeRequestAsync<T>(string method, Dictionary<string, object> postData) where T : BaseLanmezaResponse
		{
			T result;
			try
			{
				using (var httpClient = new HttpClient())
				{
					var jsonData = JsonConvert.SerializeObject(postData);
					// The logged copy drops the token key; the body actually sent still contains
					// it.
					var logData = new Dictionary<string, object>(postData);
					logData.Remove(TOKEN_TEMPLATE);
					Log.Info(string.Format("Request [{0}] with content {1}", method, JsonConvert.SerializeObject(logData)));
					httpClient.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue(CONTENT_TYPE));
					var content = new StringContent(jsonData, Encoding.UTF8, CONTENT_TYPE);
					// The HTTP status code is not inspected; success is judged only by the status
					// field in the JSON body.
					var response = await httpClient.PostAsync(new Uri(BASE_API_URL + method), content);
					var responseString = await response.Content.ReadAsStringAsync();
					// An empty response body is treated as a failure and comes back to the caller
					// as LanmezaApplicationException.
					if (string.IsNullOrEmpty(responseString))
					{
						throw new System.IO.InvalidDataException(string.Format("Response is empty on [{0}]", method));
					}
					Log.Info(string.Format("Response [{0}] returned: {1}", method, responseString));
					// A JSON object without a status field leaves it at 0, which counts as
					// SUCCESS.
					result = JsonConvert.DeserializeObject<T>(responseString);
				}
			}
			catch (Exception ex)
			{
				// Empty bodies and parse errors are caught here too; only WebException and
				// HttpRequestException count as no internet.
				if (IsNoInternet(ex))
				{
					Log.Error(string.Format("No internet during [{0}] POST request", method), ex);
					throw new LanmezaNoInternetException(ex);
				}
				Log.Error(string.Format("[{0}] POST request failed", method), ex);
				throw new LanmezaApplicationException(ex);
			}

			// This check sits outside the try, so a status such as 5 (NOT_AUTHENTICATED) becomes a
			// LanmezaApiException without being wrapped again.
			if (result.status == ApiResponseStatus.SUCCESS)
				return result;

			throw new LanmezaApiException(string.Format(" Response [{0}] with incorrect status : {1}", method, result.status));
		}

		private bool IsNoInternet(Exception ex)
		{
			return ex is WebException || ex is HttpRequestException;
		}

		private Dictionary<string, object> CreatePostToken(string accessToken)
		{
			if (IsInValidToken(accessToken))
			{
				throw new LanmezaApiException("Authentication token is inValid");
			}
			return new Dictionary<string, object> { { TOKEN_TEMPLATE, accessToken } };
		}

		private bool IsInValidToken(string accessToken)
		{
			// Besides blank tokens, any token containing "null" is rejected, e.g. "abcnull"; the
			// match is case-sensitive, so "NULL" passes.
			return string.IsNullOrWhiteSpace(accessToken) || accessToken.Contains("null");
		}
	}
}
