using System.Collections.Generic;
using Android.Content;
using Android.Content.PM;
using Android.Util;
using Java.Security;
using Slots.Android.Constants;

namespace Slots.Android
{
	/// <summary>
	/// Context helpers. One reports whether a package is installed by scanning the package
	/// manager's installed list. The other yields a Base64 digest of each signing certificate of
	/// this app's package.
	/// </summary>
	public static class AndroidExtensions
	{
		/// <summary>
		/// An empty or null package list gives false, and so does any exception thrown while
		/// reading it.
		/// </summary>
		public static bool HasPackageInstalled(this Context applicationContext, string packageName)
		{
			try
			{
				IList<PackageInfo> packages = applicationContext.PackageManager.GetInstalledPackages(0);

				if (packages != null && packages.Count > 0)
				{
					foreach (PackageInfo p in packages)
					{
						if (p.PackageName.Equals(packageName))
						{
							return true;
						}
					}
				}
			}
			catch (System.Exception)
			{
				return false;
			}

			return false;
		}

		/// <summary>
		/// This is an iterator, so the package lookup and hashing run only when the result is
		/// enumerated.
		/// </summary>
		public static IEnumerable<string> GetKeyHashes(this Context applicationContext)
		{
			var info = applicationContext.PackageManager.GetPackageInfo(AndroidApplicationConstants.PACKAGE_NANE, PackageInfoFlags.Signatures);

			foreach (global::Android.Content.PM.Signature signature in info.Signatures)
			{
				// Uses the Java "SHA" digest algorithm, with a new digest instance for each
				// signature.
				MessageDigest md = MessageDigest.GetInstance("SHA");
				md.Update(signature.ToByteArray());
				// Flag 0 is Base64 DEFAULT, so each string carries a trailing newline.
				var key = Base64.EncodeToString(md.Digest(), 0);
				yield return key;
			}
		}
	}
}
