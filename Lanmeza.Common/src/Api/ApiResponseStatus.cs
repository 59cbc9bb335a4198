/*
 * Named integer codes for the status field of parsed API replies. LanmezaApi accepts a reply only
 * when it equals SUCCESS and puts any other value, as a number, into the exception message.
 */
namespace Lanmeza.Common.Api
{
	/// <summary>
	/// Status codes found in BaseLanmezaResponse.status; only SUCCESS is treated as success.
	/// </summary>
	internal class ApiResponseStatus
	{
		public const int SUCCESS = 0;
		public const int INTERNAL_FAILURE = 1;
		public const int BAD_APP_ID = 2;
		public const int NOT_PERMITTED = 3;
		public const int NOT_REGISTERED = 4;
		public const int NOT_AUTHENTICATED = 5;
		public const int RECEIVER_NOT_REG = 6;
		public const int INVALID_DATA = 7;
		public const int INVALID_MESSAGE_DATA = 8;
		public const int INVALID_DESTINATION = 9;
		public const int NO_SUITABLE_DEVICE = 10;
		public const int APPS_API_BAD_PARAMETERS = 11;
		public const int APPS_API_APP_BLOCKED = 12;
		public const int APPS_API_TIME_OUT = 13;
		public const int APPS_API_MESSAGE_TYPE_BLOCKED = 14;
		/// <summary>
		/// This is the only negative code; the others run from 0 to 14 without gaps.
		/// </summary>
		public const int REST_STATUS_NO_POST_DATA = -200;
	}
}
