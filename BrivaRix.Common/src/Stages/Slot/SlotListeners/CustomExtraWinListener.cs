/*
 * Shows a custom extra-win animation popup whose scene path and animation state come from the
 * message, placed relative to the slot. After the modal dialog closes, a true result from
 * ShowModal sends a social-sharing message. That message carries the game id, the coins won, and
 * the title and description fields. Cleanup in finally announces the closed popup, releases and
 * disposes the popup if it was created, and releases the message's awaiter.
 */
using Evtero;
using BrivaRix.Common.Screens;
using BrivaRix.Common.Screens.Popups;
using BrivaRix.Common.Utils;
using Plugin.Common.Slot;
using static Plugin.Common.Slot.Events.ExtraWinEvents;
using static Plugin.Common.Slot.Events.SlotEvents;
using System;
using System.Threading;
using Slots.Common;
using Slots.Common.Helpers;
using BrivaRix.Common.Managers.SocialSharing;
using static BrivaRix.Common.Static;

namespace BrivaRix.Common.Stages.Slot.SlotListeners
{
	class CustomExtraWinListener : PopupSlotListener, IListener<CustomExtraWin>
	{
		private readonly GraphicsSlotGame<ReelsEngine.BaseGame.BaseReelsGame> _currentSlot;
		/// <summary>
		/// The game id is attached to the sharing message.
		/// </summary>
		private readonly int _gameId;

		/// <summary>
		/// Both text fields are public and writable; the values they hold when a share happens are
		/// the ones sent.
		/// </summary>
		public string TitleSharing = "Free 1000 coins to the first five clickers!";
		public string Description = "I just got a MEGA WIN!";

		public CustomExtraWinListener(IComponentManager componentManager, ScreenFactory screenFactory, IViewContext screen, CancellationToken cancellationToken, GraphicsSlotGame<ReelsEngine.BaseGame.BaseReelsGame> currentSlot, int gameId, IEventAggregator eventAggregator)
			: base(componentManager, screenFactory, screen, cancellationToken, eventAggregator)
		{
			_currentSlot = currentSlot;
			_gameId = gameId;
		}

		/// <summary>
		/// This method is async void, so completion is reported through message.Awaiter, which the
		/// finally block releases even on cancellation; the cancellation itself is swallowed.
		/// </summary>
		public async void Handle(CustomExtraWin message)
		{
			CustomExtraWinPopup animPopup = null;
			try
			{
				animPopup = await _screenFactory.CustomExtraWinPopup(_currentSlot.SlotContentManager, message.ScenePath, message.StateAnim).WithCancellation(_cancellationToken);

				// Shifts the popup right by half the contest panel width and copies the slot's
				// scale, so the popup lines up with the slot area.
				if (PopupConfig.NeedCenterOverSlot)
				{
					animPopup.SceneObject.Model.Position += new Evtero.Vector2D(_currentSlot.ContestPanelWidth * 0.5f, 0);
					animPopup.SceneObject.Model.Scale = new Evtero.Vector2D(_currentSlot.Model.Scale);
				}
				// Moves the popup by half the height left over above the slot: a coordinate-system
				// height of 1080 and a slot height of 900 move it by 90 on the vertical axis.
				if (PopupConfig.NeedCenterVertical)
				{
					animPopup.SceneObject.Model.Position += new Evtero.Vector2D(0, (DeviceScreen.SlotCoordinateSystem.Height - _currentSlot.Model.Size.Height) * 0.5f);
				}

				animPopup.Init();
				var isShared = await _screen.ShowModal(animPopup, _cancellationToken, message.Fade);
				// The bool from ShowModal decides whether to share, and the sharing message is
				// sent without awaiting it.
				if (isShared)
				{
					_eventAggregator.SendMessageAsync(new SocialSharingMessage(new MegaWinSharing(_gameId, message.Coins, true, TitleSharing, Description)));
				}
			}
			catch (OperationCanceledException)
			{
			}
			finally
			{
				_eventAggregator.SendMessage<PopupIsClosed>();
				// animPopup stays null when creation was cancelled or failed, so in that case
				// there is nothing to release.
				if (animPopup != null)
				{
					animPopup.Release();
					animPopup.Dispose();
				}
				message.Awaiter.Release();
			}
        }
	}
}
