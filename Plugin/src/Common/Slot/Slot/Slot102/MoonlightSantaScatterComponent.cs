/*
 * Runs the plus-one scatter animation after a spin whose result contains any configured plus-one
 * icon. Before starting, it clears the scatter and free-spins-begin flags on the stop state's
 * current response. Load resolves the state machine and builds an action activator bound to the
 * scene and the load cancellation token. Initialize then prepares the animation. Run hands the
 * built action and the caller's awaiter to the activator.
 */
using System.Collections.Generic;
using System.Linq;
using Evtero.Actions;
using Plugin.Common.Slot.Components;
using Plugin.Common.Slot.Components.ProgressPanel;
using ReelsEngine;
using ReelsEngine.BaseGame;
using ReelsEngine.BaseGame.GameStateMachine;
using ReelsEngine.BaseGame.GameStateMachine.States;
using ReelsEngine.BaseGame.ReelNetAPI;
using Slots.Common.Plugin.Model;

namespace Plugin.Common.Slot.Slot.Slot102
{
    internal class MoonlightSantaScatterComponent : SlotComponent, IRunnerComponent
    {
        private readonly MoonlightSantaScatterAnimation _animation;
        private readonly List<int> _plusOneIcons;
        private LoadContext _loadContext;
        private GameStateMachine<SpinResponse> _gameStateMachine;
        private RunnerActionActivator _actionActivator;

        public MoonlightSantaScatterComponent(List<int> plusOneIcons, MoonlightSantaScatterAnimation animation)
        {
            _animation = animation;
            _plusOneIcons = plusOneIcons;
        }

        /// <summary>
        /// Falls back to the game response's last spin result when the wrapper holds no current
        /// spin result.
        /// </summary>
        protected SpinResult SpinResult => _loadContext.ResponseWrapper.SpinResult ?? _loadContext.ResponseWrapper.GameResponse.lastSpinResult;

        public override void Load(LoadContext context)
        {
            _loadContext = context;
            _gameStateMachine = _loadContext.GameEnvironment.GetGameStateMachine<GameStateMachine<SpinResponse>>();
            _actionActivator = new RunnerActionActivator(_loadContext.Scene, _loadContext.CancellationTokenSource.Token);
        }

        public override void Initialize()
        {
            _animation.Initialise(_loadContext);
        }

        public void Run(Awaiter<bool> awaiter)
        {
            List<IconIndex> icons = ProgressPanelHelper.FindIcons(SpinResult, _plusOneIcons);
            // With no plus-one icons, Run returns without starting an action and leaves the
            // awaiter untouched.
            if (icons == null || icons.Count <= 0)
                return;
            
            // Code that later reads these flags from this response object sees them as false.
            _gameStateMachine.Stop.CurrentResponse.IsScatter = false;
            _gameStateMachine.Stop.CurrentResponse.FreeSpins.IsBegin = false;
            
            AbstractIntervalAction action = _animation.BuildAnimation(icons);
            _actionActivator.Start(action, awaiter);
        }
    }
}
