/*
 * Shows the start-of-free-spins popup when a Start message arrives, and holds the sender until the
 * popup closes. Handle adds the free-spins background and announces that a popup is open. It then
 * loads the scene named by GetSceneName, offsets it as PopupConfig asks and awaits the modal.
 * Whatever the outcome, the popup is removed and message.Awaiter is released. Subclasses change
 * only the scene, by overriding GetSceneName.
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
using ReelsEngine.EventArgs.FreeSpins;
using Slots.Common;
using Slots.Common.Helpers;
using Size = System.Drawing.Size;

namespace BrivaRix.Common.Stages.Slot.SlotListeners
{
    public class StartOfFreeSpinListener : AbstractFreeSpinListenerListener, IListener<Start>
    {
        /// <summary>
        /// Attached to each popup's Show event before the modal is displayed.
        /// </summary>
        readonly System.Action OnShow;

        public StartOfFreeSpinListener(ScreenFactory screenFactory, CancellationToken cancellationToken, 
                                       IViewContext screen, System.Action onShow, 
                                       GraphicsSlotGame<BaseReelsGame> currentSlot, 
                                       IComponentManager componentManager,
                                       IEventAggregator eventAggregator) :
            base(componentManager, screenFactory, screen, currentSlot, cancellationToken, eventAggregator)
        {
            OnShow = onShow;
        }

        /// <summary>
        /// The caller cannot await this method, so it learns that the popup is finished only
        /// through message.Awaiter.Release in the finally block.
        /// </summary>
        public virtual async void Handle(Start message)
        {
            // The background is added before the popup loads and is detached only after the popup
            // has been removed and the awaiter released.
            _currentSlot?.Tickable.AddChild(FreeSpinsBg);

            _eventAggregator.SendMessage<SlotEvents.PopupIsOpened>();
            
            try
            {
				if (_currentSlot != null)
				{
	                var popup = await _screenFactory.StartFreeSpinsPopup(_currentSlot.SlotContentManager, GetSceneName(message)).WithCancellation(_cancellationToken);
					
		            if (PopupConfig.NeedCenterOverSlot)
		            {
		                // Moves the popup right by half the contest panel width, e.g. a 300-wide
		                // panel shifts it 150 units.
		                popup.SceneObject.Model.Position += new Evtero.Vector2D(
		                    _currentSlot.ContestPanelWidth*0.5f,
		                    0
		                );
		            }

                    if(PopupConfig.NeedCenterVertical)
                    {
                        // Offsets by half the gap between screen height and slot height, e.g.
                        // heights of 1080 and 900 give a 90-unit vertical shift.
                        popup.SceneObject.Model.Position += new Evtero.Vector2D(
                            0,
                            (Static.Game.DeviceScreen.SlotCoordinateSystem.Height - _currentSlot.Model.Size.Height) * 0.5f
                            );
                    }

					popup.Init(message.FreeSpinsAmount, message.CurrentFreeSpins);
					popup.Show+=OnShow;

					// Cancellation ends this await with OperationCanceledException, which the
					// empty catch absorbs so that the finally block still runs.
					await _screen.ShowModal(popup, _cancellationToken, PopupConfig.Fade);
				}
            }
            catch (OperationCanceledException) {}
            finally
            {
                // Runs after success, cancellation or a failed load, so the popup is removed and
                // the awaiter released on each of these paths.
                RemovePopup(true);

                // The close sound is sent only when CurrentFreeSpins is zero, the same condition
                // under which popup.Init received a zero current count.
                if (message.CurrentFreeSpins == 0)
                {
                    _eventAggregator.SendMessage<SoundEvents.StartFreeSpinsClose>();
                }

                message.Awaiter.Release();
            }

            // With no slot, the ?. above added no background, so there is nothing to detach.
            if (_currentSlot == null)
            {
                return;
            }

            _currentSlot.Tickable.RemoveChild(FreeSpinsBg);
            ShowFreeSpinsBg(false);
        }

        protected virtual string GetSceneName(Start message)
        {
            return "slot/popups/start_freespins/scene.object";
        }
    }
}
