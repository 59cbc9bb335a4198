using System;

namespace Evtero.Content
{
	/// <summary>
	/// A resource that is needed could not be loaded.
	/// </summary>
	public class ResourceException : Exception
	{
		public ResourceException(string message)
			: base(message)
		{
		}
	}
}
