/*
 * Shows the start-slot popup when the game state machine triggers its init-to-idle transition,
 * unless the initial spin was a bonus or scatter. ProcessEnvironment subscribes to both the
 * InitGame entry, which sets _isEnable once, and the idle trigger, which opens the popup. The
 * popup is shown by sending a StartSlotPopup message with an awaiter, and popup opened and closed
 * messages wrap the wait.
 */
using Plugin.Common.Slot.EnvironmentComponents;
using static Plugin.Common.Slot.Events.SlotEvents;
using ReelsEngine;
using ReelsEngine.BaseGame;
using ReelsEngine.BaseGame.GameStateMachine;
using ReelsEngine.BaseGame.GameStateMachine.States;
using ReelsEngine.BaseGame.ReelNetAPI;
using System;
using System.Threading.Tasks;

namespace Plugin.Common.Slot.Slot
{
    class StartSlotPopupComponent : EnvironmentComponent
    {
        private const string SCENE_PATH = "slot/popups/start-slot/scene.object";

        private GameStateMachine<SpinResponse> _gameStateMachine;
        private readonly string _animName;
        private readonly string _scenePath;
        private ReelsEngine.Awaiter _awaiter;
        private bool _isEnable;

        public StartSlotPopupComponent(string animName = "anim", string scenePath = SCENE_PATH)
            : base()
        {
            _animName = animName;
            _scenePath = scenePath;
        }

        public override void ProcessEnvironment(MachineEnvironment environment)
        {
            _gameStateMachine = environment.GetGameStateMachine<GameStateMachine<SpinResponse>>();
            _gameStateMachine.InitToIdle.Triggered += ToIdleOnTriggered;
            _gameStateMachine.InitGame.ParamedEntering += InitGameOnParamedEntering;
        }

        /// <summary>
        /// Only the first entry into InitGame decides _isEnable, because the handler unsubscribes
        /// itself on that call.
        /// </summary>
        private void InitGameOnParamedEntering(SpinResponse current, SpinResponse previous)
        {
            _gameStateMachine.InitGame.ParamedEntering -= InitGameOnParamedEntering;
            _isEnable = !current.IsBonus && !current.IsScatter;
        }

        public override void Unsubscribe()
        {
            if (_gameStateMachine != null)
            {
                // Only the idle trigger is removed here; the InitGame handler removes itself on
                // its first call.
                _gameStateMachine.InitToIdle.Triggered -= ToIdleOnTriggered;
            }
        }

        private async void ToIdleOnTriggered(Evtero.Events.Event @event)
        {
            if (_isEnable)
            {
                MachineEnvironment.EventAggregator.SendMessage<PopupIsOpened>();
                await ShowPopup(true);
                MachineEnvironment.EventAggregator.SendMessage<PopupIsClosed>();
            }
        }

        /// <summary>
        /// Sends the animation name, scene path and close flag with an awaiter holding one
        /// reference, and completes when that awaiter does. The field is replaced on each call.
        /// </summary>
        protected virtual async Task ShowPopup(bool isPossibleClose)
        {
            _awaiter = new ReelsEngine.Awaiter();
            _awaiter.AddRef();
            MachineEnvironment.EventAggregator.SendMessage(new StartSlotPopup(_awaiter, _animName, isPossibleClose, _scenePath));
            await _awaiter;
        }
    }
}
