/*
 * Shows a start-slot popup whose scene path, animation and closability all come from the
 * StartSlotPopup message. It loads the popup, offsets it as PopupConfig asks and shows it modally.
 * A finally block then removes the popup and releases the message's awaiter, and that same awaiter
 * is awaited last. Unlike the free-spin listeners, it keeps its own slot reference and reads the
 * screen size through the slot's game.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using BrivaRix.Common.Managers.SocialSharing;
using BrivaRix.Common.Screens;
using BrivaRix.Common.Screens.Popups;
using Evtero;
using Evtero.Scene;
using Plugin.Common.Slot;
using Plugin.Common.Slot.Events;
using ReelsEngine.BaseGame;
using Slots.Common;
using Slots.Common.Helpers;
using Size = System.Drawing.Size;

namespace BrivaRix.Common.Stages.Slot.SlotListeners
{
    class StartSlotPopupListener : PopupSlotListener, IListener<SlotEvents.StartSlotPopup>
    {
        readonly GraphicsSlotGame<BaseReelsGame> _currentSlot;
        readonly System.Action OnShow;

        public StartSlotPopupListener(ScreenFactory screenFactory, CancellationToken cancellationToken,
                                      IViewContext screen, System.Action onShow, 
                                      GraphicsSlotGame<BaseReelsGame> currentSlot, 
                                      IComponentManager componentManager,
                                      IEventAggregator eventAggregator) :
            base(componentManager, screenFactory, screen, cancellationToken, eventAggregator)
        {
            OnShow = onShow;
            _currentSlot = currentSlot;
        }
			
        public async void Handle(SlotEvents.StartSlotPopup message)
        {
            // Captured before the try so that the finally block and the closing await use the same
            // awaiter instance.
            var awaiter = message.Awaiter;
            try
            {
				if (_currentSlot != null)
				{
					var popup = await _screenFactory.StartSlotPopup(_currentSlot.SlotContentManager, message.ScenePath).WithCancellation(_cancellationToken);
					// AnimationName and IsPossibleClose go to Init before any positioning is done.
					popup.Init(message.AnimationName, message.IsPossibleClose);

					if(PopupConfig.NeedCenterOverSlot)
					{
                        popup.SceneObject.Model.Position += new Evtero.Vector2D(_currentSlot.ContestPanelWidth*0.5f, 0);
					}

                    if(PopupConfig.NeedCenterVertical)
                    {
                        // The screen height comes from the slot's own game, cast to SlotsGame,
                        // rather than from Static.Game as in the free-spin listeners.
                        var game = _currentSlot.Game as SlotsGame;
                        popup.SceneObject.Model.Position += new Evtero.Vector2D(0, (game.DeviceScreen.SlotCoordinateSystem.Height - _currentSlot.Model.Size.Height) * 0.5f);
                    }

					popup.Show+=OnShow;

					await _screen.ShowModal(popup, _cancellationToken, PopupConfig.Fade);
				}
            }
            catch(OperationCanceledException) {}
            finally
            {
                RemovePopup(true);
                awaiter.Release();
            }

            // Reached only after the finally block, so the awaiter has already been released when
            // this await begins.
            await awaiter;
        }
    }
}
