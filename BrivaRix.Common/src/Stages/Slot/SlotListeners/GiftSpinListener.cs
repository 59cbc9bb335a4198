/*
 * Decides how to enter free spins or gift spins when an IsGiftFreeSpins message arrives, based on
 * the spin state in the slot's ResponseWrapper. StartFreeSpins and StartGifts show the gift popup
 * between PopupIsOpened and PopupIsClosed. Gifts only prepares the gift background, and other
 * states pass straight through. The message's awaiter orders the steps: Handle adds a reference,
 * the popup helper adds and releases its own, and each path releases Handle's reference and then
 * awaits the awaiter.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using BrivaRix.Common.Screens;
using BrivaRix.Common.Screens.Popups;
using BrivaRix.Common.Utils;
using Evtero;
using Evtero.Events;
using Plugin.Common;
using Plugin.Common.NameConventions;
using Plugin.Common.Slot;
using Plugin.Common.Slot.Events;
using ReelsEngine;
using ReelsEngine.BaseGame;
using ReelsEngine.EventArgs.FreeSpins;
using Slots.Common;
using Slots.Common.Helpers;

namespace BrivaRix.Common.Stages.Slot.SlotListeners
{
    public class GiftSpinListener : AbstractFreeSpinListenerListener,
        IListener<IsGiftFreeSpins>
    {
        public GiftSpinListener(
            ScreenFactory screenFactory,
            IViewContext screen,
            GraphicsSlotGame<BaseReelsGame> currentSlot,
            IComponentManager componentManager,
            CancellationToken cancellationToken, IEventAggregator eventAggregator)
            : base(componentManager, screenFactory, screen, currentSlot, cancellationToken, eventAggregator)
        {
            _screenFactory = screenFactory;
            _screen = screen;
        }

        /// <summary>
        /// Delegates to the slot, so every use needs _currentSlot to be non-null.
        /// </summary>
        public ResponseWrapper ResponseWrapper
        {
            get { return _currentSlot.ResponseWrapper; }
        }

        public async void Handle(IsGiftFreeSpins message)
        {
            var awaiter = message.Awaiter;
            awaiter.AddRef();

            // StartGifts leads to the gift logic, StartFreeSpins to the free-spin logic, Gifts
            // only to PrepareGiftFreeSpin, and any other state only to the release and await.
            if (ResponseWrapper.CurrentSpinsState == SpinsState.StartFreeSpins ||
                ResponseWrapper.CurrentSpinsState == SpinsState.StartGifts)
            {
                _eventAggregator.SendMessage<SlotEvents.PopupIsOpened>();

                if (ResponseWrapper.CurrentSpinsState == SpinsState.StartFreeSpins)
                {
                    await DoStartFreeSpinLogic(awaiter);
                }
                else
                {
                    await DoStartGiftSpinLogic(awaiter);
                }
                // Follows DoStartFreeSpinLogic's own PopupIsOpened and PopupIsClosed pair, so the
                // free-spin path sends each of these messages twice.
                _eventAggregator.SendMessage<SlotEvents.PopupIsClosed>();
            }
            else
            {
                if (ResponseWrapper.CurrentSpinsState == SpinsState.Gifts)
                {
                    PrepareGiftFreeSpin();
                }

                awaiter.Release();
                await awaiter;
            }
        }

        private async Task DoStartGiftSpinLogic(Awaiter awaiter)
        {
            // GiftsFreeSpinsGained is async void and not awaited, but its AddRef runs
            // synchronously before its first await. Its reference therefore exists before the next
            // line releases the one taken in Handle.
            GiftsFreeSpinsGained(awaiter,
                        new GiftsFreeSpinsEventArgs(ResponseWrapper.CountFreeSpinsStarted, true));
            awaiter.Release();
            await awaiter;

            // Runs only after the await on the awaiter, so the gift mode, GiftSpinStarted and
            // StartGiftAfterOrdinary all follow it.
            PrepareGiftFreeSpin();
            _currentSlot.GiftSpinStarted();
            _eventAggregator.SendMessage<StartGiftAfterOrdinary>();
        }

        private async Task DoStartFreeSpinLogic(Awaiter awaiter)
        {
            // Switched before the popup, so the state no longer reads StartFreeSpins once this
            // path has begun.
            ResponseWrapper.CurrentSpinsState = SpinsState.FreeSpins;

            _eventAggregator.SendMessage<SlotEvents.PopupIsOpened>();
            GiftsFreeSpinsGained(awaiter,
                                    new GiftsFreeSpinsEventArgs(ResponseWrapper.CountFreeSpinsStarted, false));
            awaiter.Release();
            await awaiter;

            _eventAggregator.SendMessage<SlotEvents.PopupIsClosed>();
            FreeSpinsBg.PostStateMachineEvent(NameConvention.Slot.BgFsShowState);
        }

        private void PrepareGiftFreeSpin()
        {
            _currentSlot.SetFreeSpinMode = true;

            // Only state machines with more than three children are switched; with three or fewer,
            // only the free-spin mode is set.
            if (FreeSpinsBg.StateMachine.Children.Count > 3)
            {
                var state = NameConvention.Slot.BgGiftEnabled;
                // Nothing is posted when there is no active state. If the first active state is
                // anything other than BgGiftEnabled, the background is hidden and then
                // BgGiftEnabled is posted.
                if (FreeSpinsBg.StateMachine.ActiveStates.Count > 0 && FreeSpinsBg.StateMachine.ActiveStates[0].Id != (FastString)state)
                {
                    HideFreeSpinsBg();
                    FreeSpinsBg.StateMachine.PostEvent(new ParamEvent<FastString>((FastString)state));
                }
            }
        }

        private async void GiftsFreeSpinsGained(Awaiter awaiter, GiftsFreeSpinsEventArgs eventArgs)
        {
            try
            {
                awaiter.AddRef();
                var popup = await _screenFactory.GiftFreeSpinsPopup().WithCancellation(_cancellationToken);
                if (PopupConfig.NeedCenterOverSlot)
                {
                    popup.SceneObject.Model.Position += new Vector2D(_currentSlot.ContestPanelWidth * 0.5f, 0);
                }

                popup.Init(eventArgs.CountFreeSpins, eventArgs.IsPlayedNowGiftsFreeSpins);
                await _screen.ShowModal(popup, default(CancellationToken), 0.85f);
            }
            catch (OperationCanceledException)
            {
            }
            finally
            {
                RemovePopup(true);
                awaiter.Release();
            }
        }
    }
}
