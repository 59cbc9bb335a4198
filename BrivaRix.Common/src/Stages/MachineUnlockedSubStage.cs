/*
 * Shows a popup announcing an unlocked machine as a modal over the parent stage's screen, and
 * completes with whether the player chose to play. If either await is cancelled, the run ends
 * silently without setting a result. The popup is exposed as Screen, so it is disposed along with
 * the substage.
 */
namespace BrivaRix.Common.Stages
{
    using System;
    using System.Threading.Tasks;

    using BrivaRix.Common.Screens;
    using BrivaRix.Common.Screens.Popups;

    using Slots.Common.Helpers;

    /// <summary>
    /// Substage that shows popups, informing that new machine has been unlocked
    /// </summary>
    public class MachineUnlockedSubStage : StageBase<MachineUnlockedParams, MachineUnlockedResult>
    {
        private NewMachineUnlockedPopup _popup;
        private IScreenFactory _screenFactory = null;

        /// <summary>
        /// Null until OnRun has created the popup, so disposing the substage before then has no
        /// popup to dispose.
        /// </summary>
        public override IViewContext Screen { get { return _popup; } }

        public MachineUnlockedSubStage(IScreenFactory screenFactory)
        {
            _screenFactory = screenFactory;
        }

        protected override async void OnRun()
        {
            try
            {
                _popup = await _screenFactory.NewGameUnlockedPopup().WithCancellation(CancellationToken);

                _popup.SetUnlockedGame(this.Parameters.GameId, this.Parameters.IsReadyToRun);
                var play = await Parent.Screen.ShowModal(_popup, this.CancellationToken);
                this.CompleteStage(new MachineUnlockedResult() { Play = play });
            }
            catch (OperationCanceledException)
            {
            }
        }
    }
}
