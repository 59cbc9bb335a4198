/*
 * Android-specific names for the app: its alias, activity and application class names, its package
 * name and a folder path for external machine content.
 */
using Slots.Common.Constants;

namespace Slots.Android.Constants
{
	public class AndroidApplicationConstants : ApplicationConstants
	{
		public const string NAME_ALIAS = "WildLuckCasino";
		public const string FULL_NAME = "com.telrania.wildluckcasino.WildLuckCasino";
		public const string SLOT_APPLICATION_NAME = "com.telrania.wildluckcasino.WildLuckCasinoApplication";
		/// <summary>
		/// GetKeyHashes looks up this package to read the signing certificates.
		/// </summary>
		public const string PACKAGE_NANE = "com.telrania.wildluckcasino";
		public const string EXTERNAL_CONTENT_FOLDER = "WildLuckCasino/Machines";
	}
}
