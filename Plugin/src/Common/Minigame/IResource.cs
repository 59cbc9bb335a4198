using System;
using Evtero;
using Evtero.Scene;

namespace Plugin.Common.Minigame
{
	/// <summary>
	/// Resource description
	/// </summary>
	public interface IResource : IDisposable
	{
		/// <summary>
		/// Reports whether this resource has scene objects built from it still in use.
		/// </summary>
		bool IsUsed { get; }

		/// <summary>
		/// Build a resource by a key
		/// </summary>
		SceneObject Build(Game game, string key);

		/// <summary>
		/// Remove scene object from this resource
		/// </summary>
		/// <param name="sceneObject">Scene object to remove</param>
		/// <returns>True if success</returns>
		bool Remove(SceneObject sceneObject);
	}
}
