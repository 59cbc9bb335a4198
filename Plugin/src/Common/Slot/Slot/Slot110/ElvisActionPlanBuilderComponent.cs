/*
 * Sets up the environment for this slot: it creates the playlist and installs an
 * ElvisActionPlanBuilder, with a big video activator and a super-stack detector, as the
 * environment's action plan builder. It also drives a hold action from slot state events: it is
 * held when free spins or autospins start and released before free spins stop or when autospins
 * stop. The two callbacks given to the hold action either restart the playlist with regular spin
 * sounds off or pause it with them back on.
 */
using System.Linq;
using JetBrains.Annotations;
using Evtero;
using Evtero.Actions;
using Evtero.Scene;
using Plugin.Common.Slot.Common.Infra;
using Plugin.Common.Slot.Common.SuperStack;
using Plugin.Common.Slot.EnvironmentComponents;
using Plugin.Common.Slot.NoWinLineTooltips;
using ReelsEngine;
using ReelsEngine.BaseGame;
using ReelsEngine.BaseGame.GameStateMachine;
using ReelsEngine.BaseGame.ReelNetAPI;

namespace Plugin.Common.Slot.Slot.Slot110
{
    class ElvisActionPlanBuilderComponent : BigVideoActionPlanBuilderComponent
    {
        ElvisPlaylist _playlist;
        SlotStateProvider _slotState;
        HoldAction _soundHoldAction;

        public override void ProcessEnvironment(MachineEnvironment environment)
        {
            base.ProcessEnvironment(environment);

            _slotState = _context.SlotState;
            // StartFsBgSound and EndFsBgSound are passed to the hold action, which calls them;
            // Hold and Release calls come from the four slot state handlers below.
            _soundHoldAction = new HoldAction(StartFsBgSound, EndFsBgSound, false);
            _slotState.StartFreeSpins += SlotStateOnStartFreeSpins;
            _slotState.BeforeStopFreeSpins += SlotStateOnBeforeStopFreeSpins;
            _slotState.StartAutospins += OnStartAutospins;
            _slotState.StopAutospins += OnStopAutospins;

            var bigVideoActivator = new BigVideoActivator(environment.ReelEngine, _context, _bigVideoHolder);
            var stackDetector = new ViewReelsSuperStackDetector(new Evtero.Size(_graphicsSlotParams.SlotRows, _graphicsSlotParams.SlotRows),
                new Evtero.Size(_graphicsSlotParams.SlotColumns, _graphicsSlotParams.SlotRows),
                _graphicsSlotParams.WildIcons.Select(i => i.IconIndex).ToList());

            // The same playlist instance is shared by this component and the builder, so the flag
            // changes below affect the plans the builder produces.
            _playlist = new ElvisPlaylist(_context.SoundsScene);
            environment.AbstractActionPlanBuilder = new ElvisActionPlanBuilder(environment.ReelEngine, environment.LineModel, environment.LineRenderObject, environment.AnimationName, environment.AnticipatorActivator, environment.WildActivator, environment.FeatureActivator, _graphicsSlotParams.WildIcons, _graphicsSlotParams.WildEnumerator, environment.GetGameStateMachine<GameStateMachine<SpinResponse>>(), environment.IconModel, bigVideoActivator, stackDetector, _playlist, _graphicsSlotParams);
        }

        public override void Unsubscribe()
        {
            // _slotState is null if ProcessEnvironment never ran, so there is nothing to
            // unsubscribe.
            if (_slotState != null)
            {
                _slotState.StartFreeSpins -= SlotStateOnStartFreeSpins;
                _slotState.BeforeStopFreeSpins -= SlotStateOnBeforeStopFreeSpins;
                _slotState.StartAutospins -= OnStartAutospins;
                _slotState.StopAutospins -= OnStopAutospins;
            }
            base.Unsubscribe();
        }

        void OnStopAutospins()
        {
            _soundHoldAction.Release();
        }

        void OnStartAutospins()
        {
            _soundHoldAction.Hold();
        }

        void SlotStateOnBeforeStopFreeSpins(SpinResponse spinResponse)
        {
            _soundHoldAction.Release();
        }

        void SlotStateOnStartFreeSpins(SpinResponse spinResponse)
        {
            _soundHoldAction.Hold();
        }

        private void StartFsBgSound()
        {
            // Stops before playing so the playlist restarts with regular spin sounds turned off.
            _playlist.Stop();
            _playlist.IsPlayRegularSpinSound = false;
            _playlist.Play();
        }

        private void EndFsBgSound()
        {
            // Pauses rather than stops, and turns regular spin sounds back on for the following
            // spins.
            _playlist.Pause();
            _playlist.IsPlayRegularSpinSound = true;
        }
    }
}
