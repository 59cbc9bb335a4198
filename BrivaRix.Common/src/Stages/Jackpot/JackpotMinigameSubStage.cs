/*
 * Shows the jackpot minigame as a modal over the parent screen, set up with the win info from the
 * stage parameters. It completes with an empty result when the minigame closes and disposes the
 * screen on unload.
 */
using System;
using Evtero;
using Slots.Common.Navigation;
using BrivaRix.Common.Managers.Jackpot;
using BrivaRix.Common.Screens;
using BrivaRix.Common.Screens.Jackpot;

namespace BrivaRix.Common.Stages.Jackpot
{
    public class JackpotMinigameSubStage : StageBase<JackpotMinigameStageParams, StageResultBase>
    {
        private readonly IScreenFactory _screenFactory;
        /// <summary>
        /// Null until the factory call in OnRun returns.
        /// </summary>
        private JackpotMinigameScreen _jackpotMinigame;

        public JackpotMinigameSubStage(IScreenFactory screenFactory)
        {
            _screenFactory = screenFactory;
        }

        public override IViewContext Screen
        {
            get { return _jackpotMinigame; }
        }

        protected override async void OnRun()
        {
            _jackpotMinigame = await _screenFactory.JackpotMinigameScreen();

            _jackpotMinigame.InitializeWinInfo(Parameters.WinInfo);

            _jackpotMinigame.MinigameClosed += () => CompleteStage(StageResultBase.Empty);
            // The modal lasts until the MinigameClosed handler completes the stage task.
            await Parent.Screen.ShowModal<StageResultBase>(_jackpotMinigame, StageCompletionSource.Task);
        }

        protected override void OnUnload()
        {
            base.OnUnload();
            _jackpotMinigame.DisposeIfNotNull();
        }
    }

    public class JackpotMinigameStageParams : StageParamsBase
    {
        /// <summary>
        /// Fixed at construction and read once in OnRun to initialize the minigame.
        /// </summary>
        public JackpotWinInfo WinInfo { get; private set; }

        public JackpotMinigameStageParams(JackpotWinInfo winInfo)
        {
            WinInfo = winInfo;
        }
    }
}
