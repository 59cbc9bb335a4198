using System;
using Evtero.Scene;
using Slots.Common.Plugin;
using Plugin.Common;
using Slots.Common.Navigation;

namespace Plugin.Common.Minigame
{
	/// <summary>
	/// Bonus game plugin behaviour
	/// </summary>
	public interface IBonusGamePlugin : IPlugin
	{
		/// <summary>
		/// Invokes when share bonus game coins is requested
		/// </summary>
		event EventHandler<BonusGameShareEventArgs> ShareBonusGame;

		/// <summary>
		/// Invokes when plugin will be closed
		/// </summary>
		void WillBeDestroyed();
	}
}
