/*
 * Shows the end-of-free-spins popup when an End message arrives, then returns the slot to normal
 * play. Handle hides the free-spins background, sends PopupIsOpened, loads the popup from the path
 * given by GetSceneName, places and fills it, and shows it modally. Under the Renvatra naming
 * convention a sharing dialog follows. A true answer from the last modal posts a free-spins
 * sharing message. A finally block removes the popup and releases the message's awaiter, and after
 * it FreeSpinsEnded runs.
 */
using System;
using System.Threading;
using Autofac;
using BrivaRix.Common.Managers.SocialSharing;
using BrivaRix.Common.Screens;
using BrivaRix.Common.Screens.Popups;
using BrivaRix.Common.Utils;
using Evtero;
using Evtero.Scene;
using Plugin.Common.NameConventions;
using Plugin.Common.Slot;
using Plugin.Common.Slot.Events;
using ReelsEngine;
using ReelsEngine.BaseGame;
using ReelsEngine.EventArgs.FreeSpins;
using Slots.Common;
using Slots.Common.Helpers;
using static BrivaRix.Common.Static;

namespace BrivaRix.Common.Stages.Slot.SlotListeners
{
    public class EndOfFreeSpinListener : AbstractFreeSpinListenerListener,
        IListener<End>
    {
        private readonly Action OnShow;

        public EndOfFreeSpinListener(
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

        /// <summary>
        /// Declared async void, so the sender cannot await it and learns of completion only through
        /// awaiter.Release in the finally block.
        /// </summary>
        public async void Handle(End message)
        {
            var awaiter = message.Awaiter;
            // Runs before the first await, so the background is hidden even when loading the popup
            // is cancelled.
            HideFreeSpinsBg();
            _eventAggregator.SendMessage<SlotEvents.PopupIsOpened>();
            try
            {
                if (_currentSlot != null)
                {
                    var popup = await _screenFactory
                        .EndFreeSpinsPopup(_currentSlot.SlotContentManager, GetSceneName(message))
                        .WithCancellation(_cancellationToken);
                    
                    if (PopupConfig.NeedCenterOverSlot)
                    {
                        // Moves the popup right by half the contest panel width: a 300-unit panel
                        // gives a 150-unit shift.
                        popup.SceneObject.Model.Position += new Vector2D(_currentSlot.ContestPanelWidth * 0.5f, 0);
                    }

                    if (PopupConfig.NeedCenterVertical)
                    {
                        // Shifts by half the gap between the slot coordinate height and the slot
                        // model height: 1080 and 900 give a 90-unit shift on Y.
                        popup.SceneObject.Model.Position +=
                            new Vector2D(0, (DeviceScreen.SlotCoordinateSystem.Height - _currentSlot.Model.Size.Height) * 0.5f);
                    }

                    popup.Init(message.WinAmount, message.TotalFreeSpins);
                    popup.Show += OnShow;
                    var result = await _screen.ShowModal(popup, _cancellationToken, PopupConfig.Fade);

                    if (NameConvention.IsRenvatra)
                    {
                        var socialDialog = await _screenFactory.IsSharingFreeSpinsPopup().WithCancellation(_cancellationToken);
                        // The sharing dialog's answer replaces the first popup's, so only this
                        // answer decides whether sharing is sent.
                        result = await _screen.ShowModal(socialDialog, _cancellationToken, PopupConfig.Fade);
                    }
                    //Modal Popups ends here.

                    if (result)
                    {
                        // Sent without awaiting, so the handler goes straight on to cleanup.
                        _eventAggregator.SendMessageAsync(new SocialSharingMessage(new FreeSpinsSharing()));
                    }
                }
            }
            catch (OperationCanceledException)
            {
                // ignored
            }
            finally
            {
                // Runs on success, on cancellation and on any other exception. The PopupIsOpened
                // sent above is answered with PopupIsClosed only when NeedSendCloseEvent is set.
                RemovePopup(true);
                if (PopupConfig.NeedSendCloseEvent)
                {
                    _eventAggregator.SendMessage<SlotEvents.PopupIsClosed>();
                }

                awaiter.Release();
            }

            // Runs after the finally block, so on cancellation it still runs. If _currentSlot is
            // null here it is skipped, as in the try block.
            if (_currentSlot == null)
            {
                return;
            }

            _currentSlot.FreeSpinsEnded();
            if (FreeSpinsBgSound != null && _currentSlot.SlotStateListener.IsAutoSpins)
            {
                FreeSpinsBgSound.Play();
            }
        }

        /// <summary>
        /// Virtual so a subclass can load a different popup scene; the default path goes straight
        /// to EndFreeSpinsPopup.
        /// </summary>
        protected virtual string GetSceneName(End message)
        {
            return "slot/popups/freespins/scene.object";
        }
    }
}
