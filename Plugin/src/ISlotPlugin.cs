using System;
using Evtero;
using Evtero.Scene;
using ValvoRix.Infrastructure;
using Plugin.Common.VideoSlot;
using ReelsEngine;
using Plugin.Common;
using Slots.Common.Navigation;

namespace Plugin
{
	/// <summary>
	/// Like the experience delegates, these two have identical signatures but are different types.
	/// </summary>
	public delegate void PluginEvent(IPlugin plugin);
	public delegate void PluginEventHandler(IPlugin plugin);

	/// <summary>
	/// Plugin description
	/// </summary>
	public interface ISlotPlugin : IPlugin
	{
		/// <summary>
		/// Method determines when minigame is finished
		/// </summary>
		void MinigameFinished();

		/// <summary>
		/// Invokes when bonus game is requested to start
		/// </summary>
		event EventHandler<MiniGameEventArgs> StartBonusGameRequest;
		/// <summary>
		/// Invokes when bonus purchase is requested
		/// </summary>
		event EventHandler<BuyCoinsEventArgs> BuyCoinsHandler;
		event EventHandler<FreeSpinsEventArgs> FreeSpinsPopupClosed;
		event EventHandler<ScatterEventArgs> ScatterPopupClosed;
		event EventHandler<EventArgs> IntroFreeSpinsPopupClosed;
		event EventHandler<GiftsFreeSpinsEventArgs> GiftsPopupObtained;

		event Action<ExtraWinType, LevelChangedEventArgs> ExtraWinGained;
		/// <summary>
		/// The awaiter lets handlers hold the slot until they finish reacting to the level change.
		/// </summary>
		event Action<Awaiter<bool>, LevelChangedEventArgs> LevelChanged;

		event Action FreeXpBigWinReceived;

		event Action SpinPressed;

		event EventHandler PaytableOpened;
		event EventHandler PaytableClosed;
	}

	public delegate void PointsChangedEvent(int count);
}
