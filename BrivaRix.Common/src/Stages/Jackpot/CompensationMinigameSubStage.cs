/*
 * Shows the compensation minigame as a modal over the parent stage's screen and completes the
 * stage when the minigame reports it has finished. OnRun creates the screen under a global loading
 * overlay, fills its reel from the parameters and subscribes MinigameFinished to CompleteStage. It
 * then awaits the modal, which is given the stage completion task. OnUnload detaches that handler
 * and disposes the screen, which may still be null if loading has not finished.
 */
using System.Threading.Tasks;
using BrivaRix.Common.Managers.Jackpot;
using BrivaRix.Common.Screens.Jackpot;
using BrivaRix.Common.Screens.Overlay;
using BrivaRix.Common.Utils;
using Evtero;

namespace BrivaRix.Common.Stages.Jackpot
{
    public class CompensationMinigameSubStage : StageBase<CompensationMinigameStageParams, StageResultBase>
    {
        readonly IScreenFactory _screenFactory;
        readonly ILoadingOverlayManager _loadingOverlayManager;
        CompensationMinigameScreen _compensationMinigameScreen;

        public CompensationMinigameSubStage(IScreenFactory screenFactory, ILoadingOverlayManager loadingOverlayManager)
        {
            _screenFactory = screenFactory;
            _loadingOverlayManager = loadingOverlayManager;
        }

        public override BrivaRix.Common.Screens.IViewContext Screen { get { return _compensationMinigameScreen; } }

        protected override async void OnRun()
        {
            using (_loadingOverlayManager.ShowGlobalOverlay())
            {
                _compensationMinigameScreen = await _screenFactory.CompensationMinigameScreen();

                _compensationMinigameScreen.InitializeReel(Parameters.ReelValues, Parameters.WinInfo);
                _compensationMinigameScreen.MinigameFinished += CompleteStage;
            }
            // The overlay's using block has already ended here, so the overlay covers only screen
            // creation and reel setup, not the modal itself.
            await Parent.Screen.ShowModal(_compensationMinigameScreen, StageCompletionSource.Task, null, fade: 0.75f);

            // Completes the stage again once the modal call returns, which covers a return that
            // was not preceded by MinigameFinished.
            CompleteStage();
        }

        protected override void OnUnload()
        {
            base.OnUnload();

            // The screen may not be set yet while OnRun is still loading; unsubscribing here stops late finish
            // events after unload.
            if (_compensationMinigameScreen != null)
                _compensationMinigameScreen.MinigameFinished -= CompleteStage;
            _compensationMinigameScreen.DisposeIfNotNull();
        }

        void CompleteStage()
        {
            CompleteStage(StageResultBase.Empty);
        }

        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
        }
    }
}
