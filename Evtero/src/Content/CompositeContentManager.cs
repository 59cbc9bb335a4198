using Evtero.Storage;

namespace Evtero.Content
{
	/// <summary>
	/// Builds the content manager of a package: the zip "&lt;packageName&gt;.zip" from the
	/// platform's asset storage, with names it lacks asked of the parent.
	/// </summary>
	public static class CompositeContentManager
	{
		/// <summary>
		/// Returns null when the package cannot be opened.
		/// </summary>
		public static IHierarchicContentManager Build(Game game, IContentManager parent, string packageName)
		{
			string zipName = packageName + ".zip";
			ZipFile zipFile = ZipFile.CreateZipFile(GetStorage(game.Platform, zipName), zipName, false);
			if (zipFile == null)
			{
				return null;
			}
			return new HierarchicContentManager(parent, game, new ZipFileStorage(zipFile, string.Empty))
			{
				Tag = packageName
			};
		}

		public static IHierarchicContentManager Build(Game game, string packageName)
		{
			return Build(game, null, packageName);
		}

		/// <summary>
		/// The storage that holds the package zip of that name.
		/// </summary>
		public static IStorage GetStorage(IPlatform platform, string packageName)
		{
			return platform.FileSystem.AssetStorage;
		}
	}
}
