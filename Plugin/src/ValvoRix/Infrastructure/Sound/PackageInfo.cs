namespace ValvoRix.Infrastructure.Sound
{
	/// <summary>
	/// A zip package of the game and the folder inside it that a manager reads from.
	/// </summary>
	public class PackageInfo
	{
		public PackageInfo(string packageName, string path)
		{
			PackageName = packageName;
			Path = path;
		}

		public string PackageName { get; private set; }

		public string Path { get; private set; }
	}
}
