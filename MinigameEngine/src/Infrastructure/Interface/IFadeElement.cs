using System;
using Evtero.Scene;

namespace MinigameEngine.Infrastructure.Interface
{
	/// <summary>
	/// A dimming overlay that a mini-game puts behind its popups.
	/// </summary>
	public interface IFadeElement : IDisposable
	{
		int DrawOrder { get; set; }

		SceneObject SceneElement { get; }
	}
}
