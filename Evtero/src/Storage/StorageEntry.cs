namespace Evtero.Storage
{
	/// <summary>
	/// One entry of a storage listing: a file or a directory, by name.
	/// </summary>
	public struct StorageEntry
	{
		public enum EntryType
		{
			File,
			Directory
		}

		public readonly EntryType Type;

		public readonly string Name;

		public StorageEntry(EntryType type, string name)
		{
			Type = type;
			Name = name;
		}
	}
}
