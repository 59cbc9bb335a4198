using System;
using System.IO;

namespace Evtero.Content
{
	/// <summary>
	/// Loads named resources. Load and OpenStream give null for a name the manager cannot find.
	/// </summary>
	public interface IContentManager : IDisposable
	{
		T Load<T>(string name, object instance = null);

		Stream OpenStream(string name);

		void UnLoad(string name);

		/// <summary>
		/// Unloads every loaded resource.
		/// </summary>
		void UnLoad();
	}
}
