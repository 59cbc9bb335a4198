using System.IO;

namespace Evtero.Storage
{
	/// <summary>
	/// A place streams are opened from by name. OpenStream gives null for a name it does not hold.
	/// </summary>
	public interface IStorage
	{
		Stream OpenStream(string name);

		bool StreamExists(string name);
	}
}
