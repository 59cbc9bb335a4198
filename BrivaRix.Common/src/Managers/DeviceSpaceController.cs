/*
 * Keeps asking the player to free storage until DeviceSpaceChecker reports enough space.
 * EnsureDeviceHasEnoughFreeSpace loops on HasEnoughSpace and shows the not-enough-storage popup
 * each round, waiting for it to close before checking again. The checker's
 * GotNotEnoughSpaceMessage event, subscribed in the constructor, also shows the popup, moved onto
 * the game thread through the dispatcher. When no view context is given, the popup goes on the
 * current stage's screen.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using BrivaRix.Common.Screens;
using BrivaRix.Common.Screens.Popups;
using Slots.Common.DeviceInfo;
using Slots.Common.Helpers;
using BrivaRix.Common.Stages;

namespace BrivaRix.Common.Managers
{
    public class DeviceSpaceController
    {
        private static readonly XLog.Logger Log = XLog.LogManager.Default.GetLogger(typeof(DeviceSpaceController).Name);
        private readonly DeviceSpaceChecker _deviceSpaceChecker;
        private readonly ScreenFactory _screenFactory;
        private readonly IStageManager _stageManager;

        public DeviceSpaceController(DeviceSpaceChecker deviceSpaceChecker, ScreenFactory screenFactory, IStageManager stageManager)
        {
            _deviceSpaceChecker = deviceSpaceChecker;
            // The handler passes no context or token, so this popup uses the current stage screen
            // and no caller can cancel it.
            _deviceSpaceChecker.GotNotEnoughSpaceMessage += () => Static.Dispatcher.ToGameThreadAsync(() => ShowNotEnoughSpacePopup());
            _screenFactory = screenFactory;
            _stageManager = stageManager;
        }

        public async Task EnsureDeviceHasEnoughFreeSpace(IViewContext context = null, CancellationToken cancellationToken = default(CancellationToken))
        {
            try
            {
                // The loop ends only when the checker reports enough space, the token is
                // cancelled, or another exception escapes. Cancellation ends the wait quietly, and
                // other errors are logged, not rethrown.
                while (!_deviceSpaceChecker.HasEnoughSpace(10485760L))
                {
                    await ShowNotEnoughSpacePopup(context, cancellationToken);
                }
            }
            catch (OperationCanceledException)
            {
            }
            catch (Exception e)
            {
                Log.Error("EnsureDeviceHasEnoughFreeSpace", e);
            }
        }

        private async Task ShowNotEnoughSpacePopup(IViewContext context = null, CancellationToken cancellationToken = default(CancellationToken))
        {
            try
            {
                if (context == null)
                {
                    context = _stageManager.CurrentStage.Screen;
                }

                // With no screen to show on, this waits a second and returns without a popup. The loop in
                // EnsureDeviceHasEnoughFreeSpace then checks again.
                if (context == null)
                {
                    await Task.Delay(1000, cancellationToken);
                    return;
                }
                
                cancellationToken.ThrowIfCancellationRequested();
                GenericPopup popup = await _screenFactory.NotEnoughStoragePopup().WithCancellation(cancellationToken);
                await context.ShowModal(popup, cancellationToken);
            }
            catch (OperationCanceledException)
            {
                // A cancellation that did not come from this token is swallowed, so the caller's
                // loop just checks space again. Only the caller's own cancellation propagates.
                if (cancellationToken.IsCancellationRequested)
                {
                    throw;
                }
            }
        }
    }
}
