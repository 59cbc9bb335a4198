/*
 * Copies text to the system clipboard through the legacy text ClipboardManager of the host
 * activity.
 */
using System;
using Android.App;
using Android.Content;
using Android.Text;
using Slots.Common.Utils;

namespace BrivaRix.Android
{
	public class AndroidClipboard : IClipboardManager
	{
		private readonly Activity _activity;

		public AndroidClipboard(Activity activity)
		{
			_activity = activity;
		}

		public void CopyText(string text)
		{
			// Any exception from the service lookup or the assignment is swallowed, so a failed
			// copy leaves the clipboard unchanged and the caller never sees an error.
			try
			{
                var clipboardManager = _activity.GetSystemService(Context.ClipboardService) as global::Android.Text.ClipboardManager;
				if (clipboardManager != null)
				{
					clipboardManager.Text = text;
				}
			}
			catch (Exception)
			{
			}
		}
	}
}
