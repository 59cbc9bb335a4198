/*
 * Adds a phoenix scene to the wild handling of a reel game. Load caches the state machine, config
 * and environment, and Initialize finds the scene with id "wild" and the phoenix plan builder.
 * Subscribe resets the scene whenever a new request is about to be made. As a runner step, Run
 * inspects the last reel of the stopped response. On the first icon equal to 2, it shows the
 * scene, announces a popup and plays a wait followed by the wild plan, keeping the awaiter open
 * until that sequence is done.
 */
using Evtero;
using Evtero.Actions;
using Evtero.Entities;
using Evtero.Events;
using Evtero.Scene;
using Evtero.States;
using Plugin.Common.Slot.Components;
using static Plugin.Common.Slot.Events.SlotEvents;
using Plugin.Common.Slot.EnvironmentComponents;
using ReelsEngine;
using ReelsEngine.BaseGame;
using ReelsEngine.BaseGame.Config;
using ReelsEngine.BaseGame.GameStateMachine;
using ReelsEngine.BaseGame.GameStateMachine.States;
using ReelsEngine.BaseGame.ReelNetAPI;
using Slots.Common;

namespace Plugin.Common.Slot.Slot.Slot58
{
    internal class PhoenixWildActivatorComponent : CommonWildActivatorComponent, IRunnerComponent
    {
        private SceneObject _phoenixScene;
        private GameStateMachine<SpinResponse> _gameStateMachine;
        private PhoenixActionPlanBuilder _actionPlanBuilder;
        private IGameConfig _gameConfig;
        private GameEnvironment _gameEnvironment;
        private ActionActivator _actionActivator;

        public PhoenixWildActivatorComponent(int slotColumns, System.Collections.Generic.IEnumerable<IconDescr> wildIndexes)
            : base(slotColumns, wildIndexes, 2)
        {
        }

        public override void Load(LoadContext context)
        {
            base.Load(context);

            _gameStateMachine = context.GameEnvironment.GetGameStateMachine<GameStateMachine<SpinResponse>>();
            _gameConfig = context.ReelsGame.GameConfig;
            _gameEnvironment = context.GameEnvironment;
        }

        public override void Unload(LoadContext context)
        {
            base.Unload(context);

            _actionActivator = null;
        }

        public override void Subscribe()
        {
            base.Subscribe();

            // Posting "empty" and deinitializing before each request clears the previous spin's
            // phoenix before the reels spin again.
            _gameStateMachine.MakeRequest.Entering += ResetPhoenixScene;
        }

        public override void Initialize()
        {
            base.Initialize();

            _phoenixScene = _scene.FindById<SceneObject>(FastString.Make("wild"));
            _actionPlanBuilder = _gameEnvironment.GetActionPlanBuilder<PhoenixActionPlanBuilder>();
        }

        private void ResetPhoenixScene()
        {
            _phoenixScene.StateMachine.PostEvent(new ParamEvent<FastString>("empty".ToFastString()));
            _phoenixScene.Deinitialize();
        }

        protected override IReelAnimationActivator CreateWildActivator(GameEnvironment gameEnvironment, SceneObject[][] wilds, SceneObject animIconHolder, IReelAnimationNameConvention nameConvention = null)
        {
            // Whatever name convention the caller passes is replaced here, so the phoenix
            // activator always uses the phoenix names.
            nameConvention = new PhoenixWildNameConvention();
            return new PhoenixWildActivator(wilds, gameEnvironment.ReelConfig.SymbolSize, animIconHolder, _wildIndexes, nameConvention);
        }

        public void Run(Awaiter<bool> awaiter)
        {
            var spin = _gameStateMachine.Stop.CurrentResponse;

            if (spin != null)
            {
                // The reference is taken before any work. It is released later either by the
                // sequence's Done event or by the check at the end of this method.
                awaiter.AddRef();

                // Only the last reel is checked for the trigger icon.
                var viewReels = _gameStateMachine.Stop.CurrentResponse.ViewReels;
                var lastReel = viewReels[viewReels.Count - 1];

                foreach (var iconIndex in lastReel)
                {
                    if (iconIndex == 2)
                    {
                        _phoenixScene.Initialize();

                        MachineEnvironment.EventAggregator.SendMessageAsync(new PopupIsOpened());

                        var phoenixState = _phoenixScene.StateMachine.FindStateById<State>("anim".ToFastString());

                        var actionPlan = _actionPlanBuilder.BuildWildAnimation(spin.WinLines,
                                                                               spin.ViewReels,
                                                                               _gameConfig.RegularSpinConfig,
                                                                               _gameEnvironment.RegularSpinSoundModel);

                        // The wait lasts as long as the phoenix state's enter action. When the
                        // wild plan has a nonzero duration, the wait is halved so the wilds start
                        // midway. For example, an enter duration of 2.0 gives a wait of 1.0.
                        var endAnimationEmpty = new EmptyAction() { Duration = phoenixState.EnterAction.Duration };

                        var phoenixAction = new SequenceAction(endAnimationEmpty, actionPlan);

                        if (actionPlan.Duration > 0)
                        {
                            endAnimationEmpty.Duration *= 0.5f;
                        }

                        phoenixAction.Done += awaiter.Release;

                        _actionActivator = new ActionActivator(_scene.FramePulse, phoenixAction);
                        _actionActivator.Start();
                        // The activator is started and the scene is sent to its animation state
                        // together, so the wait runs alongside the phoenix animation.
                        _phoenixScene.StateMachine.PostEvent(new ParamEvent<FastString>(phoenixState.Id));
                        // break limits this to one phoenix per spin, even if the icon appears more
                        // than once.
                        break;
                    }
                }

                // Covers the case where nothing is running: there is no activator, or its action
                // has already finished. The reference taken above is then released at once.
                if (_actionActivator == null || _actionActivator.Action.IsDone)
                {
                    awaiter.Release();
                }
            }
        }
    }
}
