/*
 * Plays the deposit box video as a modal over the parent screen. It creates and initializes the
 * video screen and completes the stage with an empty result when the video ends. The screen is
 * disposed on unload.
 */
using System;
using Evtero;
using static Slots.Common.Events.DepositBoxEvents;
using Slots.Common.Navigation;
using BrivaRix.Common.Screens;
using BrivaRix.Common.Screens.DepositBox;

namespace BrivaRix.Common.Stages.DepositBox
{
    public class DepositBoxVideoSubStage : StageBase<StageParamsBase, StageResultBase>
    {
        private static readonly XLog.Logger Logger = XLog.LogManager.Default.GetLogger(typeof(DepositBoxSubStage).Name);

        private readonly IScreenFactory _screenFactory;
        /// <summary>
        /// Null until the factory call in OnRun returns.
        /// </summary>
        private DepositBoxVideoScreen _screen;

        public override IViewContext Screen => _screen;

        public DepositBoxVideoSubStage(IScreenFactory screenFactory)
        {
            _screenFactory = screenFactory;
        }

        /// <summary>
        /// Errors are logged and the stage then completes with an empty result.
        /// </summary>
        protected override async void OnRun()
        {
            try
            {
                _screen = await _screenFactory.DepositBoxVideoScreen();

                _screen.Initialize();

                _screen.OnVideoEnded += () => CompleteStage(StageResultBase.Empty);

                // Passes the stage completion task so the modal lasts until the video-ended
                // handler completes the stage.
                await Parent.Screen.ShowModalScreen(_screen, StageCompletionSource.Task);
            }
            catch (OperationCanceledException e)
            {
                // A cancellation is only logged here; unlike the general catch below, this branch
                // does not complete the stage.
                Logger.Error("Operation Canceled for Deposit Box Video Stage", e);
            }
            catch (Exception e)
            {
                Logger.Error("Unknown Exception in Deposit Box Video Stage", e);
                CompleteStage(StageResultBase.Empty);
            }
        }

        protected override void OnUnload()
        {
            base.OnUnload();
            _screen.DisposeIfNotNull();
        }
    }
}
