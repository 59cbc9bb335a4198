/*
 * Shows the re-spin start popup for a re-spin Start message and releases that message's awaiter
 * when done. Handle only forwards to the overridable OnRespin. When the listener is built with
 * showPopup false, OnRespin skips the popup entirely. Otherwise it follows the same load,
 * position, show and cleanup flow as the free-spin start listener, but passes re-spin amounts.
 * Unlike that listener, it adds no background and sends no close sound.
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
using ReelsEngine.EventArgs.ReSpins;
using Slots.Common;
using Slots.Common.Helpers;
using Size = System.Drawing.Size;

namespace BrivaRix.Common.Stages.Slot.SlotListeners
{
    public class StartOfReSpinListener : AbstractFreeSpinListenerListener, IListener<Start>
    {
        readonly System.Action OnShow;
        /// <summary>
        /// When false, every Start releases its awaiter at once, with no popup and no PopupIsOpened
        /// event.
        /// </summary>
        readonly bool _showPopup;

        public StartOfReSpinListener(ScreenFactory screenFactory, CancellationToken cancellationToken,
                                       IViewContext screen, System.Action onShow, 
                                       GraphicsSlotGame<BaseReelsGame> currentSlot,
                                       IComponentManager componentManager,
                                       IEventAggregator eventAggregator, bool showPopup = true) :
            base(componentManager, screenFactory, screen, currentSlot, cancellationToken, eventAggregator)
        {
            OnShow = onShow;
            _showPopup = showPopup;
        }

        protected virtual async Task OnRespin(Start message)
        {
            if(!_showPopup)
            {
                // Released here because this early return never reaches the finally block below.
                message.Awaiter.Release();
                return;
            }

            _eventAggregator.SendMessage<SlotEvents.PopupIsOpened>();

            try
            {
                if (_currentSlot != null)
                {
                    var popup = await _screenFactory.StartReSpinsPopup(_currentSlot.SlotContentManager, GetSceneName(message)).WithCancellation(_cancellationToken);
					
                    if (PopupConfig.NeedCenterOverSlot)
                    {
                        popup.SceneObject.Model.Position += new Evtero.Vector2D(
                            _currentSlot.ContestPanelWidth*0.5f,
                            0
                        );
                    }

                    if(PopupConfig.NeedCenterVertical)
                    {
                        popup.SceneObject.Model.Position += new Evtero.Vector2D(
                            0,
                            (Static.Game.DeviceScreen.SlotCoordinateSystem.Height - _currentSlot.Model.Size.Height) * 0.5f
                            );
                    }

                    // Init receives the maximum re-spin amount first and the current re-spin count
                    // second.
                    popup.Init(message.MaxReSpinAmount, message.ReSpinsAmount);
                    popup.Show+=OnShow;

                    await _screen.ShowModal(popup, _cancellationToken, PopupConfig.Fade);
                }
            }
            catch (OperationCanceledException) {}
            finally
            {
                // Runs after success, cancellation or a failed load, so RemovePopup and the
                // awaiter release happen on each of these paths.
                RemovePopup(true);

                message.Awaiter.Release();
            }
        }
			
        /// <summary>
        /// Subclasses can replace the whole flow by overriding OnRespin, which this wrapper simply
        /// awaits.
        /// </summary>
        public virtual async void Handle(Start message)
        {
            await OnRespin(message);
        }

        protected virtual string GetSceneName(Start message)
        {
            return "slot/popups/start_respins/scene.object";
        }
    }
}
