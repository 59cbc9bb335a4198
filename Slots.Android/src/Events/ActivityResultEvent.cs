using Android.App;
using Android.Content;

namespace Slots.Android.Events
{
	/// <summary>
	/// Message that carries the request code, result code and data intent of an Android activity
	/// result; its values are set only in the constructor.
	/// </summary>
	public class ActivityResultEvent
	{
		public ActivityResultEvent(int requestCode, Result resultCode, Intent data)
		{
			RequestCode = requestCode;
			ResultCode = resultCode;
			Data = data;
		}

		public int RequestCode { get; private set; }

		public Result ResultCode { get; private set; }

		public Intent Data { get; private set; }
	}
}
