/*
 * Shows the start-respins popup when a Last message arrives, positioned by PopupConfig and filled
 * with the maximum and current respin counts. PopupIsOpened is sent first. Removal, an optional
 * PopupIsClosed and the awaiter release run in a finally block. Afterwards the free-spins
 * background sound plays again if a slot and a sound exist and the slot reports auto spins or free
 * spins.
 */
using System;
using System.Threading;
using BrivaRix.Common.Screens;
using BrivaRix.Common.Screens.Popups;
using Evtero;
using Plugin.Common.Slot;
using Plugin.Common.Slot.Events;
using ReelsEngine;
using ReelsEngine.BaseGame;
using ReelsEngine.EventArgs.ReSpins;
using Slots.Common;
using Slots.Common.Helpers;
using static BrivaRix.Common.Static;

namespace BrivaRix.Common.Stages.Slot.SlotListeners
{
    public class LastReSpinListener : AbstractFreeSpinListenerListener,
        IListener<Last>
    {
        private readonly Action OnShow;

        public LastReSpinListener(
            ScreenFactory screenFactory,
            CancellationToken cancellationToken,
            IViewContext screen,
            Action onShow,
            GraphicsSlotGame<BaseReelsGame> currentSlot,
            IComponentManager componentManager, IEventAggregator eventAggregator)
            : base(componentManager, screenFactory, screen, currentSlot, cancellationToken, eventAggregator)
        {
            _screenFactory = screenFactory;
            _cancellationToken = cancellationToken;
            _screen = screen;
            OnShow = onShow;
            _currentSlot = currentSlot;
        }

        public async void Handle(Last message)
        {
            var awaiter = message.Awaiter;
            // Sent before the try, so whether a matching PopupIsClosed follows depends only on
            // NeedSendCloseEvent, even if loading is cancelled.
            _eventAggregator.SendMessage<SlotEvents.PopupIsOpened>();
            try
            {
                if (_currentSlot != null)
                {
                    var popup = await _screenFactory
                        .StartReSpinsPopup(_currentSlot.SlotContentManager, GetSceneName(message))
                        .WithCancellation(_cancellationToken);
                    if (PopupConfig.NeedCenterOverSlot)
                    {
                        // Shifts the popup right by half the contest panel width: a 300-unit panel
                        // gives a 150-unit shift.
                        popup.SceneObject.Model.Position += new Vector2D(_currentSlot.ContestPanelWidth * 0.5f, 0);
                    }

                    if (PopupConfig.NeedCenterVertical)
                    {
                        // The vertical shift is half of the slot coordinate height minus the slot
                        // model height: 1080 and 900 give 90.
                        popup.SceneObject.Model.Position +=
                            new Vector2D(0, (DeviceScreen.SlotCoordinateSystem.Height - _currentSlot.Model.Size.Height) * 0.5f);
                    }

                    popup.Init(message.MaxReSpinAmount, message.ReSpinsAmount);
                    popup.Show += OnShow;
                    var result = await _screen.ShowModal(popup, _cancellationToken, PopupConfig.Fade);
                    //Modal Popups ends here.
                }
            }
            catch (OperationCanceledException)
            {
                // ignored
            }
            finally
            {
                RemovePopup(true);
                if (PopupConfig.NeedSendCloseEvent)
                {
                    _eventAggregator.SendMessage<SlotEvents.PopupIsClosed>();
                }

                awaiter.Release();
            }
            // Runs after the finally block, so cancellation still reaches it. Unlike the
            // end-of-free-spins handler, it also plays the sound during free spins without auto
            // spins.
            if (_currentSlot != null && FreeSpinsBgSound != null)
            {
                if (_currentSlot.SlotStateListener.IsAutoSpins || _currentSlot.SlotStateListener.IsFreeSpins)
                {
                    FreeSpinsBgSound.Play();
                }
            }
        }

        /// <summary>
        /// Virtual so a subclass can load a different respins popup scene; the default path goes
        /// straight to StartReSpinsPopup.
        /// </summary>
        protected virtual string GetSceneName(Last message)
        {
            return "slot/popups/start_respins/scene.object";
        }
    }
}
