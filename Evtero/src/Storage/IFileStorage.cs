namespace Evtero.Storage
{
	/// <summary>
	/// A storage laid out as folders, which can be narrowed to one of them.
	/// </summary>
	public interface IFileStorage : IStorage
	{
		IFileStorage CreateSubStorage(string directory);
	}
}
